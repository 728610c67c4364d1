/*
 * Colours a text cell's background and selection with the warning colours of CustomWarnColumn
 * whenever its formatted value is not empty; WarnStyle is shared with the link cell.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    /// <summary>
    /// 有内容（警告）的单元格用 CustomWarnColumn 的金色绘制
    /// </summary>
    public class DataGridViewCustomWarnCell : DataGridViewTextBoxCell
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // The style passed to this paint is changed before base.Paint so the colours take
            // effect.
            WarnStyle(cellStyle, formattedValue);
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
        }

        internal static void WarnStyle(DataGridViewCellStyle cellStyle, object formattedValue)
        {
            // A null or empty value keeps the style unchanged.
            if (formattedValue == null || formattedValue.ToString().Length == 0) return;
            cellStyle.BackColor = CustomWarnColumn.BackColor;
            cellStyle.SelectionBackColor = CustomWarnColumn.SelectionBackColor;
        }
    }
}
