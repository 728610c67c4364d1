/*
 * Shows each objective question's type as a button labelled single or multiple choice. Clicking it
 * switches MaxOptionCount between 1 and 0 after the user confirms. The answer, part-score and
 * score cells all read MaxOptionCount, which is why the whole grid is invalidated after a change.
 * Hover is checked against the screen cursor position, so the cell keeps no mouse state.
 */
using MarkEntity.EntityClient;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace MarkFormsControl.Grid {
    /// <summary>
    /// 客观题题型
    /// </summary>
    public class ObjectiveTypeColumnCell : DataGridViewTextBoxCell {
        public ObjectiveTypeColumnCell() : base() { }
       

        /// <summary>
        /// 单击时，改变单选还是多选
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClick(DataGridViewCellEventArgs e) {
            // Header clicks (row -1) are ignored.
            if (e.RowIndex < 0) {
                return;
            }
            IList<Objective> list = DataGridView.DataSource as IList<Objective>;
            if (list == null || list.Count < e.RowIndex + 1) {
                return;
            }
            Objective objective = list[e.RowIndex];
            // The prompt names the question and the type it will switch to. Any answer other than
            // OK leaves the question unchanged.
            if(MessageBox.Show(DataGridView.FindForm(), string.Format("确认要把{0}设置为{1}吗？", objective.ObjectiveNo, objective.MaxOptionCount == 1? "多选":"单选"), "确认操作", MessageBoxButtons.OKCancel) != DialogResult.OK) {
                return;
            }
            // Single choice becomes 0 and anything else becomes 1, so a question never moves
            // straight from one multi-choice count to another.
            if (objective.MaxOptionCount == 1) {
                objective.MaxOptionCount = 0;
            }else {
                objective.MaxOptionCount = 1;
            }
            // Repaints every column, because other cells change their look and editability from
            // MaxOptionCount.
            DataGridView.Invalidate();
            base.OnClick(e);
        }

        /// <summary>
        /// The base handler is not called. Invalidating the column redraws the hover look, which
        /// Paint works out from the live cursor.
        /// </summary>
        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e) {
            DataGridView.InvalidateColumn(e.ColumnIndex);
        }

        /// <summary>
        /// 绘制处理
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
            IList<Objective> list = DataGridView.DataSource as IList<Objective>;
            if (list == null || list.Count < rowIndex +1) {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);//绘制有关セル
                return;
            }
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

            Objective objective = list[rowIndex];

            //绘制得分按钮(当鼠标插入时，按钮做成被按下状态)
            Rectangle buttonRect = cellBounds;
            Rectangle borderWidths = BorderWidths(advancedBorderStyle);
            buttonRect.X += borderWidths.X;
            buttonRect.Y += borderWidths.Y;
            buttonRect.Height -= borderWidths.Height;
            buttonRect.Width -= borderWidths.Width;
            Rectangle r = DataGridView.GetCellDisplayRectangle(ColumnIndex, rowIndex, true);//获取セルの位置と大きさ
            // The display rectangle is moved to screen coordinates so it can be compared with
            // Control.MousePosition.
            Point screenPos = Control.MousePosition;
            r.Location = DataGridView.PointToScreen(r.Location);
            // The bound cell value is replaced by a label derived only from MaxOptionCount.
            value = objective.MaxOptionCount == 1 ? "单选" : "多选";
            // The hover test uses the whole display rectangle, so the button looks pressed while
            // the cursor is anywhere over the cell.
            if (r.Contains(screenPos)) {
                ButtonRenderer.DrawButton(graphics, buttonRect, PushButtonState.Pressed);
                TextRenderer.DrawText(graphics, value.ToString(), DataGridView.Font, buttonRect, SystemColors.ControlText);
            } else {
                ButtonRenderer.DrawButton(graphics, buttonRect, PushButtonState.Normal);
                TextRenderer.DrawText(graphics, value.ToString(), this.DataGridView.Font, buttonRect, SystemColors.ControlText);
            }
        }
       
    }
}
