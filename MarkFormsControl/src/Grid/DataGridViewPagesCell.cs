/*
 * Turns a zero-based page index into a one-based sheet number, using the owning column's
 * PagePerCount for each sheet.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    /// <summary>
    /// 把页序号显示为第几张（从1起），如每张2面时序号5显示为3
    /// </summary>
    public class DataGridViewPagesCell : DataGridViewTextBoxCell
    {
        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            CustomPagesColumn col = OwningColumn as CustomPagesColumn;
            // Values in any other column, null values or non-numeric text are formatted unchanged.
            if (col != null && value != null && int.TryParse(value.ToString(), out int page))
            {
                // A PagePerCount of 0 or less counts as one page per sheet, so index 5 then shows
                // 6.
                value = page / (col.PagePerCount > 0 ? col.PagePerCount : 1) + 1;
            }
            return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
        }
    }
}
