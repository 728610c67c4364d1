/*
 * Objective score cell that paints multiple-choice rows as a read-only button showing the score
 * followed by "分". Other rows paint as a normal editable text cell. The read-only flag is set on
 * each paint, so it follows the row's current MaxOptionCount. The cell tracks the mouse position
 * itself so it can draw the hover state.
 */
using MarkEntity.EntityClient;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace MarkFormsControl.Grid {
    /// <summary>
    /// 客观题得分表列
    /// </summary>
    public class ObjectiveScoreColumnCell : DataGridViewTextBoxCell {
        /// <summary>
        /// Cell-relative mouse position; Point.Empty means the pointer is not over the cell.
        /// </summary>
        private Point mousePos = Point.Empty;
        public ObjectiveScoreColumnCell() : base() { }
      
        /// <summary>
        /// 鼠标移动处理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e) {
            // Invalidating the column lets the previously hovered cell repaint as well.
            mousePos = e.Location;
            DataGridView.InvalidateColumn(e.ColumnIndex);
        }

        /// <summary>
        /// 鼠标离开
        /// </summary>
        protected override void OnMouseLeave(int rowIndex) {
            // Clearing the position removes the pressed look on the next row repaint.
            mousePos = Point.Empty;
            base.OnMouseLeave(rowIndex);
            DataGridView.InvalidateRow(rowIndex);
        }

        /// <summary>
        /// 绘制处理
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
            IList<Objective> list = DataGridView.DataSource as IList<Objective>;
            // Unbound rows, out-of-range rows and single-choice rows paint as a plain editable
            // text cell, so a row that turns single choice becomes editable again. Multiple-choice
            // rows are set to read-only below.
            if (list == null || list.Count < rowIndex + 1 || list[rowIndex].MaxOptionCount == 1) {
                DataGridView.Rows[rowIndex].Cells[ColumnIndex].ReadOnly = false;//设置强制把这个单元格当前是非只读状态
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);//绘制有关セル
                return;
            }

            // This is set during painting, so a multiple-choice row cannot be edited once it has
            // been drawn.
            DataGridView.Rows[rowIndex].Cells[ColumnIndex].ReadOnly = true;//设置强制把这个单元格改为只读状态
            //背景描画
            if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background) {
                SolidBrush solidBrush = new SolidBrush(cellStyle.BackColor);//生成背景色的画笔
                graphics.FillRectangle(solidBrush, cellBounds);
                solidBrush.Dispose();
            }
            //画边框
            if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border) {
                PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }

            // The button fills the cell inside its borders.
            Rectangle buttonRect = cellBounds;
            Rectangle borderWidths = BorderWidths(advancedBorderStyle);
            buttonRect.X += borderWidths.X;
            buttonRect.Y += borderWidths.Y;
            buttonRect.Height -= borderWidths.Height;
            buttonRect.Width -= borderWidths.Width;
            // Converts the stored cell-relative position into grid coordinates so it can be
            // compared with buttonRect, which comes from cellBounds.
            Point gridPos = mousePos;
            Rectangle r = DataGridView.GetCellDisplayRectangle(ColumnIndex, rowIndex, true);//获取セルの位置と大きさ
            gridPos.Offset(r.Location);//加上セルの起点
            // Hover is the only pressed condition here. The text is value.ToString() followed by
            // "分".
            if (buttonRect.Contains(gridPos) && mousePos != Point.Empty) {
                ButtonRenderer.DrawButton(graphics, buttonRect, PushButtonState.Pressed);
                TextRenderer.DrawText(graphics, value.ToString() + "分", DataGridView.Font, buttonRect, SystemColors.ControlText);
            } else {
                ButtonRenderer.DrawButton(graphics, buttonRect, PushButtonState.Normal);
                TextRenderer.DrawText(graphics, value.ToString() + "分", this.DataGridView.Font, buttonRect, SystemColors.ControlText);
            }
        }
    }
}
