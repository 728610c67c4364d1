/*
 * Declares a record list filtered by conditions keyed by filter kind and column. Conditions are
 * added, removed or tested by that pair, and FilterChange rebuilds the shown records from them.
 */
using MarkEntity.CustomItems.Ext;
using MarkEntity.Filters;
using System.Collections.Generic;

namespace MarkInterface
{
    /// <summary>
    /// 带过滤条件的记录列表；过滤条件按种类和列（key）区分
    /// </summary>
    public interface IFilterBindingList<T>
    {
        /// <summary>把满足除该种类、该列之外所有过滤条件的记录加入 result</summary>
        void FilterList(FilterTypes filterType, string key, IList<T> result);
        void AddFilterByType(FilterTypes filterType, string key, CustomFilter filter);
        void RemoveFilterByType(FilterTypes filterType, string key);
        bool ContainsByType(FilterTypes filterType, string key);
        /// <summary>按当前过滤条件重新生成显示的记录</summary>
        void FilterChange();
        /// <summary>读入所有记录的答案（AnswersObj）</summary>
        void LoadAnswersBatch();
    }
}
