/*
 * Draws one button per subject in PaperPreSubjectColumn.subjectTitles for each
 * TestPaperRosterImport row. A click on a button calls ChangeSubject with that subject's full
 * name. A button is drawn pressed when the cell value text contains the subject's full name.
 * Button widths come from the glyph width the first Paint measures, and getRects also widens the
 * owning column as a side effect.
 */
using MarkEntity.EntityClient;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace MarkFormsControl.Grid {
    public class PaperPreSubjectColumnCell : DataGridViewTextBoxCell {
        /// <summary>
        /// OnMouseMove is empty and only OnMouseLeave touches this field, so it stays Point.Empty
        /// and buttons show pressed only for subjects in the cell value.
        /// </summary>
        private Point mousePos = Point.Empty;
        public PaperPreSubjectColumnCell() : base() { }

        /// <summary>
        /// 鼠标点击处理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e) {
            if (DataGridView.ReadOnly) {
                return;
            }

            Rectangle r = DataGridView.GetCellDisplayRectangle(ColumnIndex, e.RowIndex, true);//获取になったセルの位置と大きさ
            Point p = e.Location;
            // The click point is moved into the grid coordinates that getRects uses.
            p.Offset(r.Location);//ローカル座標をデスクトップ上の座標に変更

            IList<TestPaperRosterImport> list = DataGridView.DataSource as IList<TestPaperRosterImport>;
            if (list == null) {
                return;
            }
            TestPaperRosterImport importItem = list[e.RowIndex];
            PreSubjectCellRect[] rects = getRects(e.RowIndex);
            for (int i = 0; i < rects.Length; i++) {
                PreSubjectCellRect srect = rects[i];
                if (rects[i].rect.Contains(p)) {
                    // Only the first button containing the point is used. A click between buttons
                    // changes nothing but still repaints the cell.
                    importItem.ChangeSubject(srect.subjectFullTitle);
                    break;
                }
            }
            DataGridView.InvalidateCell(e.ColumnIndex, e.RowIndex);
        }

        /// <summary>
        /// 鼠标移动处理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e) {
            //列比较宽，移动太消耗性能
        }

        /// <summary>
        /// 鼠标离开
        /// </summary>
        protected override void OnMouseLeave(int rowIndex) {
            // Leaving the cell clears the position and repaints the row, as the other button cells
            // do.
            if (DataGridView.ReadOnly) {
                return;
            }
            mousePos = Point.Empty;
            base.OnMouseLeave(rowIndex);
            DataGridView.InvalidateRow(rowIndex);
        }

        /// <summary>
        /// 绘制处理
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
            PaperPreSubjectColumn subjectColumn = OwningColumn as PaperPreSubjectColumn;
            // The width is measured once per column from one wide CJK glyph plus 2px.
            // InitSubject-style resets do not apply here, so it stays fixed after the first paint.
            if(subjectColumn.wordWidth == -1) {
                SizeF bigSize = graphics.MeasureString("我", DataGridView.Font);
                subjectColumn.wordWidth = bigSize.Width + 2;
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

            string subjectString = "";
            // A null value is treated as an empty string, which matches no subject.
            if(value != null) {
                subjectString = value.ToString();
            }

            // rects[0] starts at the cell's display origin, which is used to shift the hover
            // position.
            PreSubjectCellRect[] rects = getRects(rowIndex);
            Rectangle basicRect = rects[0].rect;
            Point gridPos = mousePos;
            gridPos.Offset(basicRect.Location);
            // A subject counts as selected when its full name appears anywhere in the cell text,
            // so the order and separators in the value do not matter.
            for (int i = 0; i < rects.Length; i++) {
                PreSubjectCellRect srect = rects[i];

                //绘制得分按钮(当鼠标插入时，或已经选择的内容，按钮做成被按下状态)

                if ((srect.rect.Contains(gridPos) && mousePos != Point.Empty) || subjectString.IndexOf(srect.subjectFullTitle) > -1){
                    ButtonRenderer.DrawButton(graphics, srect.rect, PushButtonState.Pressed);
                    TextRenderer.DrawText(graphics, srect.subjectTitle, DataGridView.Font, srect.rect, Color.Black);
                } else {
                    ButtonRenderer.DrawButton(graphics, srect.rect, PushButtonState.Normal);
                    TextRenderer.DrawText(graphics, srect.subjectTitle, this.DataGridView.Font, srect.rect, Color.Black);
                }
            }
        }


        /// <summary>
        /// 取得矩形区域
        /// </summary>
        /// <param name="rowIndex">行号</param>
        /// <returns></returns>
        private PreSubjectCellRect[] getRects(int rowIndex) {
            // Button positions are in grid client coordinates taken from the visible part of the
            // cell.
            Rectangle rect = DataGridView.GetCellDisplayRectangle(ColumnIndex, rowIndex, true);//获取当前セルの位置と大きさ
                                                                                               //由于表格行高固定，所以所有列的高度固定，宽度按答案选项位置来
            int btnWidth = DataGridView.RowTemplate.Height;//回答行高度，兼用为按钮的高度和宽度

            Rectangle rectClone = rect;
            rectClone.Width = btnWidth;
            rectClone.Height = btnWidth;

            // The array is sized for the six subjects in subjectTitles.
            PreSubjectCellRect[] srects = new PreSubjectCellRect[6];
            PaperPreSubjectColumn subjectColumn = OwningColumn as PaperPreSubjectColumn;

            int XPos = rect.X;
            string[] fullTitles = PaperPreSubjectColumn.subjectTitles.Keys.ToArray();
            for(int i = 0; i < fullTitles.Length; i++) {
                string key = fullTitles[i];
                rectClone.X = XPos;
                PreSubjectCellRect psrect = new PreSubjectCellRect {
                    rect = rectClone,
                    subjectFullTitle = key,
                    subjectTitle = PaperPreSubjectColumn.subjectTitles[key],
                };
                // Width is glyph width times abbreviation length. With a wordWidth of 14.0, each
                // single-character button is 14px wide.
                psrect.rect.Width = (int)(subjectColumn.wordWidth * psrect.subjectTitle.Length);
                srects[i] = psrect;
                // Steps to the next button with a 1px gap. With a wordWidth of 14.0, X advances by
                // 15.
                XPos += (int)(subjectColumn.wordWidth * psrect.subjectTitle.Length + 1);
            }
            
            if(srects.Length > 0) {
                Rectangle lastrect = srects[srects.Length - 1].rect;
                // Span from the cell origin to the end of the last button, plus 2. With a
                // wordWidth of 14.0: 75 + 14 + 2 = 91.
                int currentMax = lastrect.X + lastrect.Width - rect.X + 2;
                if (currentMax > subjectColumn.maxWidth) {
                    //最长的决定列的宽度
                    subjectColumn.maxWidth = currentMax;
                    // The column width is raised, never lowered, so the widest row seen so far
                    // sets it.
                    OwningColumn.Width = subjectColumn.maxWidth;
                }
            }
            
            return srects;
        }
    }
}
