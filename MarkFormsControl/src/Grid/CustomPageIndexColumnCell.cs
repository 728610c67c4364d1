/*
 * Draws each cell of the page column as a button showing the record's 1-based sheet number,
 * highlighted while the mouse is over it. GetValue computes the number from the row's ReadData in
 * the grid's IFilterListChild source and the paper found for its SheetBlockId. A mouse-up toggles
 * the owning CustomPageIndexColumn's shared menu beside the cell. It hides the entry for the
 * record's current sheet and leaves the cell in the menu's Tag for the column's changeIndex to
 * read.
 */
using MarkBase.Result;
using MarkEntity.EntityClient;
using MarkEntity.Read;
using MarkInterface;
using static MarkService.Constants;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    public class CustomPageIndexColumnCell : DataGridViewTextBoxCell
    {

        /// <summary>
        /// Mouse position relative to this cell, where Point.Empty means the mouse is not over it.
        /// A pointer exactly at the cell's top-left corner therefore also counts as outside.
        /// </summary>
        private Point mousePos = Point.Empty;
        public CustomPageIndexColumnCell()
        {
        }
        //鼠标背景颜色的改变的核心方法是onmousemove
        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            mousePos = e.Location;//e为当前的鼠标点，获得鼠标所有坐标
            // The whole column is repainted so the cell the mouse just left also loses its
            // highlight.
            this.DataGridView.InvalidateColumn(e.ColumnIndex);//刷新dataGrivdview
        }
        protected override void OnMouseLeave(int rowIndex)
        {
            mousePos = Point.Empty;
            base.OnMouseLeave(rowIndex);
            this.DataGridView.InvalidateRow(rowIndex);//刷新当前的datagrivdview的一行
        }
        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            base.OnClick(e);
        }
        protected override void OnMouseUp(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseUp(e);
            Rectangle cellDisplayRectangle = this.DataGridView.GetCellDisplayRectangle(this.ColumnIndex, e.RowIndex, true);
            // This is the top-right corner of the cell, so the menu opens just to the right of it.
            Point location = new Point(cellDisplayRectangle.X + cellDisplayRectangle.Width, cellDisplayRectangle.Y);

            CustomPageIndexColumn col = this.OwningColumn as CustomPageIndexColumn;
            IFilterListChild child = this.DataGridView.DataSource as IFilterListChild;
            if (child == null || e.RowIndex >= child.Count) return;
            ReadData rd = child[e.RowIndex];

            // Hides the entry for the record's current sheet: with PerReadCount 2 and PageIndex 2,
            // the item tagged 2, "设为第 2 张", is hidden.
            foreach (ToolStripMenuItem item in col.ContextMenuStrip.Items)
            {
                item.Visible = (byte)item.Tag != rd.PageIndex;
            }

            // A second click on the same cell clears the Tag and does not reopen the menu, so
            // clicks on one cell toggle it.
            if (col.ContextMenuStrip.Tag == this)
            {
                col.ContextMenuStrip.Tag = null;
            }
            else
            {
                col.ContextMenuStrip.Tag = this;
                col.ContextMenuStrip.Show(this.DataGridView, location);
            }
        }

        protected override object GetValue(int rowIndex)
        {
            // Negative row indexes are left to the base implementation.
            if (rowIndex < 0) return base.GetValue(rowIndex);

            IFilterListChild child = this.DataGridView.DataSource as IFilterListChild;
            if (child == null || rowIndex >= child.Count) return base.GetValue(rowIndex);
            ReadData read = child[rowIndex];
            if (read == null) return base.GetValue(rowIndex);
            // A record with no sheet block shows an empty button, and so does one whose paper
            // lookup fails.
            if (read.SheetBlockId == 0) return null;
            ReturnRet<SheetPaper> rt_paper = Projects.getPaperBySheetBlockId(read.SheetBlockId);
            if (rt_paper.isError()) return null;
            // Integer division maps a page index to a 1-based sheet number: PageIndex 5 with
            // PerReadCount 2 gives 5/2+1 = 3.
            return read.PageIndex / rt_paper.Data.paper.PerReadCount + 1;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // Every paint marks this row's cell read-only, so the grid does not start editing the
            // number.
            this.DataGridView.Rows[rowIndex].Cells[this.ColumnIndex].ReadOnly = true;
            if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
            {

                SolidBrush cellBackground = new SolidBrush(cellStyle.BackColor);
                graphics.FillRectangle(cellBackground, cellBounds);
                cellBackground.Dispose();
            }
            if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
            {
                base.PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }


            // The button fills the cell minus its borders.
            Rectangle displayRectangle = cellBounds;
            Rectangle borderWidths = base.BorderWidths(advancedBorderStyle);
            displayRectangle.X += borderWidths.X;
            displayRectangle.Y += borderWidths.Y;
            displayRectangle.Height -= borderWidths.Height;
            displayRectangle.Width -= borderWidths.Width;


            Point gridPos = mousePos;
            // mousePos is relative to the cell, so it is shifted by the cell's display location
            // before being tested against displayRectangle, which is in grid coordinates.
            Rectangle rc = this.DataGridView.GetCellDisplayRectangle(this.ColumnIndex, rowIndex, true);
            gridPos.Offset(rc.Location);
            if (displayRectangle.Contains(gridPos) && mousePos != Point.Empty)
            {
                //绘制背景样式
                ButtonRenderer.DrawButton(graphics, displayRectangle, System.Windows.Forms.VisualStyles.PushButtonState.Hot);
                // A null value, from a missing sheet block or a failed lookup, leaves the button
                // without text.
                if (value == null) return;
                //字体大小，颜色。。。。
                TextRenderer.DrawText(graphics, value.ToString(), this.DataGridView.Font, displayRectangle, SystemColors.ControlText);
            }
            else
            {
                //绘制背景样式
                ButtonRenderer.DrawButton(graphics, displayRectangle, System.Windows.Forms.VisualStyles.PushButtonState.Disabled);
                if (value == null) return;
                //字体大小，颜色。。。。
                TextRenderer.DrawText(graphics, value.ToString(), this.DataGridView.Font, displayRectangle, SystemColors.ControlText);
            }
        }
    }
}
