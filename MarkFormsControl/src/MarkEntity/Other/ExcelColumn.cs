namespace MarkEntity.Other
{
    /// <summary>
    /// 字段与excel列的对应, *开头为必填项
    /// </summary>
    public class ExcelColumn
    {
        public string ColumnName { get; set; }
        /// <summary>
        /// excel中的列序号, -1为未对应
        /// </summary>
        public int ColIndex { get; set; } = -1;
        public string Memo { get; set; }
    }
}
