/*
 * Paints a progress bar in a grid cell from its value, taking the color and value format from the
 * owning CustomProgressBarColumn. The background and border are drawn first, then a bar whose
 * width is the cell width times a ratio, then the text centered over it. Any exception while
 * painting is written to the console and the rest of the cell is left undrawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    public class CustomProgressBarCell : DataGridViewCell
    {
        public CustomProgressBarCell()
        {

        }
        public CustomProgressBarCell(CustomProgressBarColumn col)
        {
            // ValueType is fixed from the column's ProgressTextType at the time this cell is
            // built: type 1 means a numeric ratio and any other type a text value.
            if (col.ProgressTextType == 1)//默认返回int类型
            {
                this.ValueType = typeof(int);
            }
            else
            {
                this.ValueType = typeof(string);//文本两种格式时，统一返回文本格式如0/0
            }
        }
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            try
            {
                CustomProgressBarColumn col = this.OwningColumn as CustomProgressBarColumn;
                //画Cell背景色
                using (Brush gridBrush = new SolidBrush(cellStyle.BackColor))
                {
                    graphics.FillRectangle(gridBrush, cellBounds);
                }
                //画边框
                base.PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
                //画ProgressBar部分
                using (SolidBrush barBrush = new SolidBrush(col.ProgressBarColor))
                {
                    // The ratio stays 0 and the text stays null when ProgressTextType is neither 1
                    // nor 2, so the bar stays empty.
                    float ratio = 0.0f; //比率值 0.00~1.00
                    string progressText = null;//显示文本


                    if (col.ProgressTextType == 1)
                    {
                        // A missing value counts as 0 and is shown as "0%".
                        if (value == null || value == DBNull.Value)
                        {
                            value = 0;
                        }
                        // Type 1 values are fractions: 0.4567 fills 45.67% of the width and shows
                        // "45.67%" after rounding to two decimals.
                        ratio = Convert.ToSingle(value);
                        float percent = (float)Math.Round(ratio * 100, 2);
                        progressText = string.Format("{0}%", percent);
                    }
                    else if (col.ProgressTextType == 2)
                    {
                        if (value == null || value == DBNull.Value)
                        {
                            // A missing value shows "0/0" with an empty bar.
                            value = "0/0";
                        }
                        progressText = value.ToString();
                        string[] parts = progressText.Split('/');
                        // In "a/b" the bar fills a divided by b, so "3/4" fills three quarters; a
                        // zero second part gives an empty bar rather than a division by zero.
                        if (Convert.ToDouble(parts[1]) != 0)
                        {
                            ratio = (float)(Convert.ToDouble(parts[0]) / Convert.ToDouble(parts[1]));//比率值等于当前进度比率
                        }
                        else
                        {
                            ratio = 0;
                        }
                    }
                    //画进度
                    graphics.FillRectangle(barBrush, cellBounds.X, cellBounds.Y + 1, cellBounds.Width * ratio, cellBounds.Height - 3);
                    //写文本
                    SizeF textSize = graphics.MeasureString(progressText, cellStyle.Font);
                    // Centers the text: in a 100-pixel cell, text 40 pixels wide starts 30 pixels
                    // in.
                    float tx = cellBounds.X + (cellBounds.Width - textSize.Width) / 2;
                    float ty = cellBounds.Y + (cellBounds.Height - textSize.Height) / 2;
                    using (SolidBrush textBrush = new SolidBrush(cellStyle.ForeColor))
                    {
                        graphics.DrawString(progressText, cellStyle.Font, textBrush, tx, ty);
                    }
                }
            }
            catch(Exception err)
            {
                // Input such as "3" with no slash, or a non-numeric part in "a/b", throws before
                // the bar is drawn and ends up here.
                Console.WriteLine(err.Message);
            }
        }


    }
}
