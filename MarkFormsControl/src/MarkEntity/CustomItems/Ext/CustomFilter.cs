/*
 * Holds one choice of a header drop-down. The list shows it through ToString, and the header cell
 * compares ValueType and Value to find the current choice again.
 */
using MarkEntity.Filters;

namespace MarkEntity.CustomItems.Ext
{
    /// <summary>
    /// 表头下拉列表中的一个过滤选项：Key 为列（题号），Text 为显示的文字，Value 为比较的值
    /// </summary>
    public class CustomFilter
    {
        public FilterTypes FilterType { get; set; }
        public string Title { get; set; }
        public string Key { get; set; }
        public FilterValueTypes ValueType { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Without a separate value, the shown text is also the value compared.
        /// </summary>
        public CustomFilter(FilterTypes filterType, string title, string key, FilterValueTypes valueType, string text) : this(filterType, title, key, valueType, text, text) { }

        public CustomFilter(FilterTypes filterType, string title, string key, FilterValueTypes valueType, string text, string value)
        {
            FilterType = filterType;
            Title = title;
            Key = key;
            ValueType = valueType;
            Text = text;
            Value = value;
        }

        /// <summary>
        /// The list box shows the entry by this text.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
