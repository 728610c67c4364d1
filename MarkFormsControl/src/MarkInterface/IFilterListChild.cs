/*
 * Declares the grid's view of the filtered records; Parent holds all records and their filters.
 */
using MarkEntity.Read;

namespace MarkInterface
{
    /// <summary>
    /// 表格的数据源：过滤后显示的记录，Parent 为持有全部记录和过滤条件的列表
    /// </summary>
    public interface IFilterListChild
    {
        int Count { get; }
        ReadData this[int index] { get; }
        IFilterBindingList<ReadData> Parent { get; }
    }
}
