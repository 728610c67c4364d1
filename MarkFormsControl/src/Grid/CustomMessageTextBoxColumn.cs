/*
 * Makes a read-only text column whose header cell, current and default for new ones, is a
 * DataGridViewAutoFilterColumnHeaderCell.
 */
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    /// <summary>
    /// 识别消息列，表头可按错误类型过滤
    /// </summary>
    public class CustomMessageTextBoxColumn : DataGridViewTextBoxColumn
    {
        public CustomMessageTextBoxColumn()
        {
            this.DefaultHeaderCellType = typeof(DataGridViewAutoFilterColumnHeaderCell);
            this.HeaderCell = new DataGridViewAutoFilterColumnHeaderCell();
            this.ReadOnly = true;
        }
    }
}
