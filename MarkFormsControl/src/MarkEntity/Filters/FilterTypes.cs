/*
 * Two enumerations: the kinds of filter condition a record list can hold, and the kinds of value
 * such a filter can compare against.
 */
namespace MarkEntity.Filters
{
    /// <summary>
    /// 过滤条件的种类：识别错误、页码、列文本
    /// </summary>
    public enum FilterTypes
    {
        RecordCountFilter,
        PageIndexFilter,
        ColumnTextFilter,
    }

    /// <summary>
    /// 过滤值的种类
    /// </summary>
    public enum FilterValueTypes
    {
        Reset,
        Text,
        AllError,
        AllAccurate,
        AllNull,
        NotNull,
    }
}
