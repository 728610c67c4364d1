/*
 * Text column whose cells are DataGridViewTitleColumnCell, with TableName and Format carried for
 * those cells. Clone copies both, since base.Clone only copies the base column's properties.
 */
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    /// <summary>
    /// 把int值显示为名称的列：TableName 为 Date、YesNo、Status、ProjectType、ArtsSciences 或名称表，Format 为日期格式
    /// </summary>
    public class DataGridViewTitleColumn : DataGridViewTextBoxColumn
    {
        public string TableName { get; set; }
        public string Format { get; set; }

        public DataGridViewTitleColumn()
        {
            CellTemplate = new DataGridViewTitleColumnCell();
        }

        public override object Clone()
        {
            DataGridViewTitleColumn col = (DataGridViewTitleColumn)base.Clone();
            col.TableName = TableName;
            col.Format = Format;
            return col;
        }
    }
}
