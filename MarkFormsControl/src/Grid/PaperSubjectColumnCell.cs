/*
 * Grid cell that draws one button per paper subject in a row bound to an IList of Objective.
 * Clicking a button toggles that row's PaperSubjectId. getRects does the layout for painting,
 * clicking and hit lookup, and gives rectangles in grid client coordinates, so mouse positions,
 * which are cell-relative, are shifted by the cell's display rectangle first. The owning
 * PaperSubjectColumn is shared state: it holds the lazily loaded subject list, the width measured
 * for one character, and a maximum width that getRects enlarges to fit the buttons. mousePos from
 * OnMouseMove drives the hover highlight in Paint.
 */
using MarkEntity.EntityClient;
using static MarkService.Constants;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    /// <summary>
    /// 考试科目选项
    /// </summary>
    public class PaperSubjectColumnCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// 鼠标位置
        /// </summary>
        Point mousePos = Point.Empty;

        /// <summary>
        /// 构造函数
        /// </summary>
        public PaperSubjectColumnCell()
        {
        }

        /// <summary>
        /// 根据要点击的位置获取相应的科目ID
        /// </summary>
        /// <param name="e"></param>
        /// <param name="testPaperId"></param>
        /// <returns>点击到的科目，未点击到有效区域时为null</returns>
        public PaperSubject GetPaperSubjectId(DataGridViewCellMouseEventArgs e, long testPaperId)
        {
            //得到单元格的偏移位置
            Rectangle cellDisplayRect = this.DataGridView.GetCellDisplayRectangle(
                    this.OwningColumn.Index, e.RowIndex, true
                );

            //鼠标点击的位置
            Point location = e.Location;

            //加上单元格偏移，使其坐标位于应用程序区域
            location.Offset(cellDisplayRect.Location);

            //计算得到2科目复选框的坐标
            var rects = getRects(testPaperId, e.RowIndex);

            // Returns the first button that contains the click, or null when the click falls in
            // the gaps or past the last button.
            for (int index = 0; index < rects.Length; index++)
            {
                if (rects[index].rect.Contains(location))
                {
                    return new PaperSubject(rects[index].optionValue, rects[index].optionString);
                }
            }
            return null;
        }

        /// <summary>
        /// 鼠标点击
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            // A read-only grid ignores clicks, so the row value cannot change.
            if (this.DataGridView.ReadOnly)
            {
                return;
            }
            base.OnMouseClick(e);


            //得到单元格的偏移位置
            Rectangle cellDisplayRect = this.DataGridView.GetCellDisplayRectangle(
                    this.ColumnIndex, e.RowIndex, true
                );

            //鼠标点击的位置
            Point location = e.Location;

            //加上单元格偏移，使其坐标位于应用程序区域
            location.Offset(cellDisplayRect.Location);

            // Only Objective lists are supported. With any other data source the click does
            // nothing beyond the base handling.
            var list = this.DataGridView.DataSource as IList<Objective>;
            if (list == null)
            {
                return;
            }

            //当前行数据信息
            Objective objective = list[e.RowIndex];

            //计算得到2科目复选框的坐标
            var rects = getRects(objective.TestPaperId, e.RowIndex);

            // Clicking the selected subject again clears it to 0. Clicking another subject selects
            // it. The loop stops at the first hit.
            for (int index = 0; index < rects.Length; index++)
            {
                var item = rects[index];

                //是否在区域内
                if (rects[index].rect.Contains(location))
                {
                    //修改值
                    if (objective.PaperSubjectId == item.optionValue)
                    {
                        objective.PaperSubjectId = 0;
                    }
                    else
                    {
                        objective.PaperSubjectId = item.optionValue;
                    }
                    break;
                }
            }

            //刷新当前单元格
            this.DataGridView.InvalidateCell(e.ColumnIndex, e.RowIndex);
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            if (this.DataGridView.ReadOnly)
            {
                return;
            }
            // The cell-relative mouse position is stored, and the whole column is invalidated so
            // hover highlights move between rows.
            mousePos = e.Location;
            this.DataGridView.InvalidateColumn(e.ColumnIndex);
        }

        /// <summary>
        /// 鼠标离开
        /// </summary>
        /// <param name="rowIndex"></param>
        protected override void OnMouseLeave(int rowIndex)
        {
            if (this.DataGridView.ReadOnly)
            {
                return;
            }
            //清除鼠标位置，刷新当前行
            mousePos = Point.Empty;
            // Clearing mousePos before repainting removes the hover highlight from the row being
            // left.
            base.OnMouseLeave(rowIndex);
            this.DataGridView.InvalidateRow(rowIndex);
        }

        /// <summary>
        /// 重绘
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            var list = this.DataGridView.DataSource as IList<Objective>;
            if (list == null)
            {
                // Non-Objective data sources fall back to default text-cell painting.
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                return;
            }
            var column = this.OwningColumn as PaperSubjectColumn;

            // -1 marks "not measured". One CJK character is measured once per column, and that
            // width sizes every button.
            if (column.wordWidth == -1)
            {
                SizeF chSize = graphics.MeasureString("我", this.DataGridView.Font);
                column.wordWidth = chSize.Width;
            }

            Objective objective = list[rowIndex];

            #region 绘制背景颜色
            // Background and border are painted only when the requested paint parts include them.
            if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
            {
                SolidBrush cellBackground = new SolidBrush(cellStyle.BackColor);
                graphics.FillRectangle(cellBackground, cellBounds);
                cellBackground.Dispose();
            }
            #endregion


            #region 绘制边框
            if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
            {
                PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }
            #endregion

            var rects = getRects(objective.TestPaperId, rowIndex);
            if (rects.Length == 0)
            {
                // Without subjects, only the background and border are drawn.
                return;
            }

            // The first button starts at the cell's display location, so adding it turns the
            // cell-relative mousePos into grid coordinates like the rects.
            var firstRect = rects[0].rect;
            var gridPos = mousePos;
            gridPos.Offset(firstRect.Location);


            for (int index = 0; index < rects.Length; index++)
            {
                var item = rects[index];

                // A button is drawn hot when hovered (mousePos not empty) or when it is the row's
                // selected subject. All other buttons are drawn disabled.
                if ((rects[index].rect.Contains(gridPos) && mousePos != Point.Empty) || item.optionValue == objective.PaperSubjectId)
                {

                    ButtonRenderer.DrawButton(graphics, rects[index].rect, System.Windows.Forms.VisualStyles.PushButtonState.Hot);
                    TextRenderer.DrawText(graphics, rects[index].optionString, this.DataGridView.Font, rects[index].rect, Color.Black);
                }
                else
                {
                    ButtonRenderer.DrawButton(graphics, rects[index].rect, System.Windows.Forms.VisualStyles.PushButtonState.Disabled);
                    TextRenderer.DrawText(graphics, rects[index].optionString, this.DataGridView.Font, rects[index].rect, Color.Black);
                }
            }
        }

        /// <summary>
        /// Subjects are loaded only while the column's list is null, so the first testPaperId seen
        /// fills it for every row.
        /// </summary>
        private ScoreCellRect[] getRects(long testPaperId, int rowIndex)
        {
            var column = this.OwningColumn as PaperSubjectColumn;

            if (column.paperSubjects == null)
            {
                column.LoadPaperSubjects(testPaperId);
            }

            Rectangle cellDisplayRect = this.DataGridView.GetCellDisplayRectangle(
                this.ColumnIndex, rowIndex, true
            );

            // Buttons are as tall as the row template, and each one is as wide as wordWidth times
            // the title length.
            int cellheight = this.DataGridView.RowTemplate.Height;
            var buttonRect = cellDisplayRect;
            buttonRect.Width = cellheight;

            buttonRect.Height = cellheight;
            int x = cellDisplayRect.X;

            ScoreCellRect[] rects = new ScoreCellRect[column.paperSubjects.Count];
            for (int i = 0; i < column.paperSubjects.Count; i++)
            {
                buttonRect.X = x;

                // The next button starts one pixel past this one's width. Example: cell X 100,
                // wordWidth 16, title lengths 2 and 3 give buttons at X 100 (width 32) and X 133
                // (width 48).
                x += (int)(column.wordWidth * column.paperSubjects[i].PaperSubjectTitle.Length + 1);

                ScoreCellRect scoreCellRect = new ScoreCellRect();
                scoreCellRect.rect = buttonRect;
                scoreCellRect.rect.Width = (int)(column.wordWidth * column.paperSubjects[i].PaperSubjectTitle.Length);
                scoreCellRect.optionString = column.paperSubjects[i].PaperSubjectTitle;
                scoreCellRect.optionValue = column.paperSubjects[i].PaperSubjectId;
                rects[i] = scoreCellRect;
            }

            if (rects.Length != 0)
            {
                var lastRect = rects[rects.Length - 1].rect;
                // Continuing the example, the needed width is 133 + 48 - 100 + 2 = 83. The column
                // only grows to fit, never shrinks.
                var width = lastRect.X + lastRect.Width - cellDisplayRect.X + 2;
                if (width > column.maxWidth)
                {
                    column.maxWidth = width;
                    this.OwningColumn.Width = column.maxWidth;
                }
            }

            return rects;


        }
    }
}
