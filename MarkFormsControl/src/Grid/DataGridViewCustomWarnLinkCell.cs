/*
 * Link cell that takes the same warning colours as the text cell by calling its WarnStyle before
 * the base link painting.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    /// <summary>
    /// 警告链接单元格，颜色同 DataGridViewCustomWarnCell
    /// </summary>
    public class DataGridViewCustomWarnLinkCell : DataGridViewLinkCell
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // Must run before base.Paint, which draws with this cellStyle.
            DataGridViewCustomWarnCell.WarnStyle(cellStyle, formattedValue);
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
        }
    }
}
