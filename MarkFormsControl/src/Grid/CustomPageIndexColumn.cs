/*
 * Provides a column, hidden unless there are several sheets, whose shared context menu lets the
 * user move a record to another sheet. SetPageInfo builds one menu item per sheet, each tagged
 * with that sheet's first page index, and must run after the column is in a grid on a form.
 * CustomPageIndexColumnCell opens the menu and stores itself in the menu's Tag. changeIndex reads
 * that cell back, finds its ReadData in the grid's IFilterListChild source and raises
 * PageMenuClick with the tagged index.
 */
using MarkBase.Result;
using MarkEntity.EntityClient;
using MarkEntity.Papers;
using MarkEntity.Read;
using MarkInterface;
using static MarkService.Constants;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    public class CustomPageIndexColumn : DataGridViewTextBoxColumn
    {
        internal Paper paper;
        internal int PagePerCount;
        internal int PageCount;
        internal ContextMenuStrip ContextMenuStrip = new ContextMenuStrip();
        public delegate void PageMenuClickHandle(object sender, ReadData rd, byte pageIndex);
        public event PageMenuClickHandle PageMenuClick;

        public CustomPageIndexColumn()
        {
            base.CellTemplate = new CustomPageIndexColumnCell();
            this.DefaultHeaderCellType = typeof(DataGridViewAutoFilterColumnHeaderCell);
            // Mono makes the header cell before DefaultHeaderCellType is set.
            this.HeaderCell = new DataGridViewAutoFilterColumnHeaderCell();
        }

        public override object Clone()
        {
            CustomPageIndexColumn col = base.Clone() as CustomPageIndexColumn;
            col.PageCount = this.PageCount;
            col.PagePerCount = PagePerCount;
            // The clone gets the same menu instance rather than a copy, and paper is not carried
            // over.
            col.ContextMenuStrip = this.ContextMenuStrip;
            return col;
        }

        public void SetPageInfo(int pageCount, Paper paper)
        {
            this.PageCount = pageCount;
            this.paper = paper;
            this.PagePerCount = paper.PerReadCount;
            this.Visible = this.PageCount > 1;
            // With one sheet or none the column is hidden and the existing menu items are left in
            // place.
            if (this.PageCount > 1)
            {
                ContextMenuStrip.Items.Clear();
                for (int c = 0; c < this.PageCount; c++)
                {
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    item.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
                    item.Padding = new System.Windows.Forms.Padding(1, 1, 1, 1);
                    // The column must already sit in a grid hosted on a form, or this line throws.
                    item.Font = this.DataGridView.FindForm().Font;
                    item.Text = "设为第 " + (c + 1).ToString() + " 张";
                    item.Click += changeIndex;
                    // Tag holds the first page index of sheet c+1: with PerReadCount 2 and three
                    // sheets the items are tagged 0, 2 and 4.
                    item.Tag = (byte)(c * PagePerCount);
                    ContextMenuStrip.Items.Add(item);
                }
            }
        }

        private void changeIndex(object sender, EventArgs e)
        {
            // This is the cell that opened the menu; clearing the Tag means another pick needs the
            // menu opened again from a cell.
            DataGridViewCell cell = ContextMenuStrip.Tag as DataGridViewCell;
            if (cell == null) return;
            ContextMenuStrip.Tag = null;
            if (this.PageMenuClick == null) return;
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item == null) return;
            byte index = (byte)item.Tag;
            IFilterListChild child = this.DataGridView.DataSource as IFilterListChild;

            // Rows at or past the filtered list's count have no record, so nothing is raised.
            if (child == null || cell.RowIndex >= child.Count) return;
            ReadData rd = child[cell.RowIndex];
            PageMenuClick(cell, rd, index);
        }

        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            set
            {
                // Any other cell type, null included, is silently ignored, so every cell stays a
                // CustomPageIndexColumnCell that can open the menu.
                CustomPageIndexColumnCell cell = value as CustomPageIndexColumnCell;
                if (cell == null) return;
                base.CellTemplate = value;
            }
        }

    }
}
