/*
 * Draws an objective question's comma-separated options as a row of square buttons and lets a
 * click toggle them in Objective.ObjectiveAnswer. getRects builds the button rectangles in grid
 * client coordinates, and both the click hit-test and painting use them. A button is drawn pressed
 * when its option value shares bits with the answer, or when the stored mouse position lies over
 * it. Single-choice rows hold one option value. Other rows combine option values with bitwise OR,
 * and AnswerString is rebuilt after every change.
 */
using MarkEntity.EntityClient;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace MarkFormsControl.Grid {
    /// <summary>
    /// 客观题答案列
    /// </summary>
    public class ObjectiveAnswerColumnCell : DataGridViewTextBoxCell {
        /// <summary>
        /// Last mouse position relative to the cell; Point.Empty means no hover. Paint offsets it
        /// by the cell origin to compare it with the button rectangles.
        /// </summary>
        private Point mousePos = Point.Empty;
        public ObjectiveAnswerColumnCell() : base() { }

        /// <summary>
        /// 鼠标点击处理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e) {
            if (DataGridView.ReadOnly) {
                return;
            }
            base.OnMouseClick(e);

            Rectangle r = DataGridView.GetCellDisplayRectangle(ColumnIndex, e.RowIndex, true);//获取になったセルの位置と大きさ
            Point p = e.Location;
            // Shifts the cell-relative click point by the cell's display origin, into the same
            // grid coordinates that getRects returns.
            p.Offset(r.Location);//ローカル座標をデスクトップ上の座標に変更

            IList<Objective> list = DataGridView.DataSource as IList<Objective>;
            if(list == null) {
                return;
            }
            Objective objective = list[e.RowIndex];
            ScoreCellRect[] rects = getRects(objective, e.RowIndex);
            for (int i = 0; i < rects.Length; i++) {
                ScoreCellRect srect = rects[i];
                if (rects[i].rect.Contains(p)) {
                    // When MaxOptionCount is 1, the clicked option replaces the answer, and
                    // clicking the same option again clears it to 0.
                    if(objective.MaxOptionCount == 1) {
                        //单选模式，点中后就取这个值，但如果当前已经是这个值了，就取消掉。
                        if(objective.ObjectiveAnswer == srect.optionValue) {
                            objective.ObjectiveAnswer = 0;
                        }else {
                            objective.ObjectiveAnswer = (int)srect.optionValue;
                        }
                    }else if ((objective.ObjectiveAnswer & srect.optionValue) != 0) {
                        // OR-ing then subtracting removes the option's bits. For example, answer 5
                        // with option value 4 gives (5|4)-4 = 1.
                        objective.ObjectiveAnswer = (objective.ObjectiveAnswer | (int)srect.optionValue) - (int)srect.optionValue;//イベント処理にビットを反転する
                    } else {
                        objective.ObjectiveAnswer = objective.ObjectiveAnswer | (int)srect.optionValue;//ビットを反転する
                    }
                    // Keeps the text form in step with the numeric answer after any toggle.
                    objective.AnswerString = objective.getOptionByValue(objective.ObjectiveAnswer);
                    break;
                }
            }
            // Repaints only this cell so the new pressed states appear at once.
            DataGridView.InvalidateCell(e.ColumnIndex, e.RowIndex);
        }

        /// <summary>
        /// 鼠标移动处理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e) {
            if (DataGridView.ReadOnly) {
                return;
            }
            mousePos = e.Location;
            // The whole column is invalidated because the hover state is kept per cell and the
            // previously hovered cell must also redraw.
            DataGridView.InvalidateColumn(e.ColumnIndex);
        }

        /// <summary>
        /// 鼠标离开
        /// </summary>
        protected override void OnMouseLeave(int rowIndex) {
            if (DataGridView.ReadOnly) {
                return;
            }
            // Clearing the position and repainting the row drops the hover highlight once the
            // pointer leaves.
            mousePos = Point.Empty;
            base.OnMouseLeave(rowIndex);
            DataGridView.InvalidateRow(rowIndex);
        }

        /// <summary>
        /// 绘制处理
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
            IList<Objective> list = DataGridView.DataSource as IList<Objective>;
            if (list == null) {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);//绘制有关セル
                return;
            }
            // Paint assumes rowIndex indexes the bound list directly.
            Objective objective = list[rowIndex];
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

            ScoreCellRect[] rects = getRects(objective,rowIndex);
            Rectangle basicRect = rects[0].rect;
            // Split always returns at least one element, so rects[0] exists even for an empty
            // option string. Its location is the cell origin used to turn mousePos into grid
            // coordinates.
            Point gridPos = mousePos;
            gridPos.Offset(basicRect.Location);
            for (int i = 0; i < rects.Length; i++) {
                ScoreCellRect srect = rects[i];

                //绘制得分按钮(当鼠标插入时，或已经选择的内容，按钮做成被按下状态)
                int objValue = objective.getValueByOptions(srect.optionString);//从一个选项字符串计算出的值

                // The second test uses the value computed from the option text. It shows every
                // option whose bits overlap the answer as selected, even without hover.
                if ((srect.rect.Contains(gridPos) && mousePos != Point.Empty) || (objValue & objective.ObjectiveAnswer) != 0) {//描画位置的按钮处于被按下状态的情况
                    ButtonRenderer.DrawButton(graphics, srect.rect, PushButtonState.Pressed);
                    TextRenderer.DrawText(graphics, srect.optionString, DataGridView.Font, srect.rect, Color.Black);
                } else {
                    ButtonRenderer.DrawButton(graphics, srect.rect, PushButtonState.Normal);
                    TextRenderer.DrawText(graphics, srect.optionString, this.DataGridView.Font, srect.rect, Color.Black);
                }
            }
        }


        /// <summary>
        /// 取得矩形区域
        /// </summary>
        /// <param name="objective">客观题对象</param>
        /// <param name="rowIndex">行号</param>
        /// <returns></returns>
        private ScoreCellRect[] getRects(Objective objective, int rowIndex) {
            // With cutOverflow set to true, the rectangle is limited to the visible part of the
            // cell, so a partly scrolled row gets buttons at its visible origin.
            Rectangle rect = DataGridView.GetCellDisplayRectangle(ColumnIndex, rowIndex, true);//获取当前セルの位置と大きさ
            //由于表格行高固定，所以所有列的高度固定，宽度按答案选项位置来
            int btnHeight = rect.Height;

            Rectangle rectClone = rect;
            // Buttons are squares as wide as the cell is tall.
            rectClone.Width = btnHeight;

            string[] options = objective.ObjectiveOption.Split(',');
            ScoreCellRect[] srects = new ScoreCellRect[options.Length];
            for (int i = 0; i < options.Length; i++) {
                // Each button starts one pixel after the previous one. With a height of 22,
                // buttons start at X, X+23, X+46 and so on.
                rectClone.X = rect.X + i * (btnHeight + 1);

                srects[i] = new ScoreCellRect {
                    rect = rectClone,
                    optionString = options[i],
                    optionValue = objective.getValueByOptions(options[i])
                };
            }

            return srects;
        }
    }
}
