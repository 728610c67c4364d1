/*
 * Draws a combo button at the right of the column header and toggles a drop-down ListBox under it
 * when the grid reports a header click inside that button. Showing the list asks the subclass to
 * rebuild filters, lists them and preselects the current choice. A click on an item or Enter calls
 * UpdateFilter and then hides it; Escape, focus loss or another button click just hide it. The
 * cell follows its grid's DataBindingComplete and header clicks, moving the handlers when the cell
 * changes grid. A reset binding calls ResetFilter. Subclasses keep filtered and
 * selectedFilterValue; this class only reads them, to outline the button and to preselect.
 */
using MarkEntity.CustomItems.Ext;
using MarkEntity.Filters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    /// <summary>
    /// 带下拉按钮的列头：点按钮时由 PopulateFilters 生成 filters 并列在 dropDownListBox 中，选中一项时调用 UpdateFilter
    /// </summary>
    public abstract class DataGridViewAutoFilterColumnHeaderCellSelf : DataGridViewColumnHeaderCell
    {
        /// <summary>
        /// Rebuilt by PopulateFilters before each show; the list box holds these same objects and
        /// shows each by its Text.
        /// </summary>
        protected List<CustomFilter> filters = new List<CustomFilter>();
        /// <summary>
        /// One list per header cell, reused on every show; it is a child of the grid only while
        /// shown.
        /// </summary>
        protected ListBox dropDownListBox = new ListBox();
        protected bool filteringEnabled = true;
        /// <summary>
        /// When true, Paint draws a blue outline around the button.
        /// </summary>
        protected bool filtered;
        /// <summary>
        /// Matched against the rebuilt filters by ValueType and Value string equality, not by
        /// reference, so a fresh object with the same value is still preselected.
        /// </summary>
        protected CustomFilter selectedFilterValue;
        protected string currentColumnFilter = String.Empty;
        /// <summary>
        /// Guards against a second show and draws the button pushed while the list is open.
        /// </summary>
        private bool dropDownShowing;
        /// <summary>
        /// The grid whose events this cell has subscribed to. It is kept because by the time
        /// OnDataGridViewChanged runs, DataGridView already names the new grid.
        /// </summary>
        private DataGridView hookedGrid;

        /// <summary>
        /// Fills filters. It runs after EndEdit, so a value still being edited is committed first.
        /// </summary>
        protected abstract void PopulateFilters();

        /// <summary>
        /// Runs while the list is still showing, so dropDownListBox.SelectedItem holds the chosen
        /// filter.
        /// </summary>
        protected abstract void UpdateFilter();

        /// <summary>
        /// Called when the bound list raises a Reset binding.
        /// </summary>
        public abstract void ResetFilter();

        public virtual bool FilteringEnabled
        {
            get { return filteringEnabled; }
            set
            {
                filteringEnabled = value;
                // Turning filtering off also closes an open list.
                if (!value) HideDropDownList();
            }
        }

        /// <summary>
        /// 消息列按错误类型过滤，页码列按页过滤，其它列按答案文本过滤
        /// </summary>
        public FilterTypes GetFilterTypes()
        {
            if (OwningColumn is CustomMessageTextBoxColumn) return FilterTypes.RecordCountFilter;
            if (OwningColumn is CustomPageIndexColumn) return FilterTypes.PageIndexFilter;
            return FilterTypes.ColumnTextFilter;
        }

        /// <summary>
        /// 下拉按钮在单元格中的位置，bounds 为单元格的位置
        /// </summary>
        protected Rectangle DropDownButtonBounds(Rectangle bounds)
        {
            // The button is square, at most 17 px and 2 px inset top and bottom: a 24 px header
            // gives size 17 at x = Right - 20, y = Y + 3; a 15 px header gives size 11.
            int size = Math.Min(bounds.Height - 4, 17);
            return new Rectangle(bounds.Right - size - 3, bounds.Y + (bounds.Height - size) / 2, size, size);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            // Nothing is drawn when filtering is off or this paint pass skips content backgrounds.
            // Drawing after base keeps the button on top of the header text.
            if (!FilteringEnabled || (paintParts & DataGridViewPaintParts.ContentBackground) == 0) return;
            Rectangle button = DropDownButtonBounds(cellBounds);
            // The Invalidate calls in Show and Hide repaint this state.
            ControlPaint.DrawComboButton(graphics, button, dropDownShowing ? ButtonState.Pushed : ButtonState.Normal);
            if (filtered)
            {
                using (Pen pen = new Pen(Color.RoyalBlue, 2)) graphics.DrawRectangle(pen, button);
            }
        }

        // Mono does not pass header mouse events to the header cell, so the grid's header click is used.
        private void DataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // e.Location is relative to the header cell, so the button bounds are built from the
            // origin with the header's displayed size.
            if (e.ColumnIndex != ColumnIndex || !FilteringEnabled || e.Button != MouseButtons.Left
                || !DropDownButtonBounds(new Rectangle(Point.Empty, DataGridView.GetCellDisplayRectangle(ColumnIndex, -1, false).Size)).Contains(e.Location)) return;
            if (dropDownShowing) HideDropDownList();
            else ShowDropDownList();
        }

        /// <summary>
        /// 生成过滤选项并显示在列头下方
        /// </summary>
        public void ShowDropDownList()
        {
            // Without a grid there is nowhere to host the list.
            if (DataGridView == null || dropDownShowing) return;
            DataGridView.EndEdit();
            PopulateFilters();
            dropDownListBox.Items.Clear();
            int selected = 0;
            foreach (CustomFilter filter in filters)
            {
                // If several filters match, the last one is preselected; with no match the first
                // item is.
                if (selectedFilterValue != null && filter.ValueType == selectedFilterValue.ValueType && filter.Value == selectedFilterValue.Value) selected = dropDownListBox.Items.Count;
                dropDownListBox.Items.Add(filter);
            }
            // With no filters nothing opens and dropDownShowing stays false.
            if (dropDownListBox.Items.Count == 0) return;
            dropDownListBox.SelectedIndex = selected;
            Rectangle header = DataGridView.GetCellDisplayRectangle(ColumnIndex, -1, false);
            // IntegralHeight is off so the list keeps the exact height set below.
            dropDownListBox.IntegralHeight = false;
            dropDownListBox.Font = DataGridView.Font;
            // Width is at least 120. Height fits all items but stops at the grid's bottom, and
            // never drops below one row: with ItemHeight 14 and 10 items it is 144; with 100 px
            // left below the header, 100; with 5 px left, 18.
            dropDownListBox.Bounds = new Rectangle(header.Left, header.Bottom, Math.Max(header.Width, 120),
                Math.Max(dropDownListBox.ItemHeight + 4, Math.Min(dropDownListBox.ItemHeight * dropDownListBox.Items.Count + 4, DataGridView.ClientSize.Height - header.Bottom)));
            // Handlers are attached on each show and detached in HideDropDownList, so they never
            // run twice.
            dropDownListBox.MouseClick += DropDownListBox_MouseClick;
            dropDownListBox.PreviewKeyDown += DropDownListBox_PreviewKeyDown;
            dropDownListBox.KeyDown += DropDownListBox_KeyDown;
            dropDownListBox.LostFocus += DropDownListBox_LostFocus;
            // Set before the list is added and focused, so from here on a LostFocus closes it.
            dropDownShowing = true;
            DataGridView.Controls.Add(dropDownListBox);
            dropDownListBox.Visible = true;
            dropDownListBox.BringToFront();
            dropDownListBox.Focus();
            DataGridView.InvalidateCell(this);
        }

        public void HideDropDownList()
        {
            // Focus goes back to the grid only when an open list is closed.
            bool wasShowing = dropDownShowing;
            // The flag is cleared and the handlers removed before the list is hidden, so the
            // LostFocus that hiding raises does not call back in.
            dropDownShowing = false;
            dropDownListBox.MouseClick -= DropDownListBox_MouseClick;
            dropDownListBox.PreviewKeyDown -= DropDownListBox_PreviewKeyDown;
            dropDownListBox.KeyDown -= DropDownListBox_KeyDown;
            dropDownListBox.LostFocus -= DropDownListBox_LostFocus;
            dropDownListBox.Visible = false;
            // A cell already taken off its grid only hides the list.
            if (DataGridView == null) return;
            DataGridView.Controls.Remove(dropDownListBox);
            if (wasShowing) DataGridView.Focus();
            DataGridView.InvalidateCell(this);
        }

        private void DropDownListBox_MouseClick(object sender, MouseEventArgs e)
        {
            // A click below the last item selects nothing and is ignored.
            if (dropDownListBox.IndexFromPoint(e.Location) == ListBox.NoMatches) return;
            // Applied before hiding, while the selection is still in the list.
            UpdateFilter();
            HideDropDownList();
        }

        // Under Mono the grid takes Enter as its own dialog key; as an input key it reaches the list's KeyDown.
        private void DropDownListBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) e.IsInputKey = true;
        }

        private void DropDownListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the selection and closes; Escape closes without applying.
            if (e.KeyCode == Keys.Enter) UpdateFilter();
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape) HideDropDownList();
        }

        private void DropDownListBox_LostFocus(object sender, EventArgs e)
        {
            // Leaving the list closes it; the flag stops a second hide after it is already closed.
            if (dropDownShowing) HideDropDownList();
        }

        /// <summary>
        /// 跟随所在的表格：数据源重置后按其中的过滤条件重置列头状态，点列头的下拉按钮时显示或隐藏列表
        /// </summary>
        protected override void OnDataGridViewChanged()
        {
            // Detach from the old grid first so it no longer drives this cell.
            if (hookedGrid != null)
            {
                hookedGrid.DataBindingComplete -= DataGridView_DataBindingComplete;
                hookedGrid.ColumnHeaderMouseClick -= DataGridView_ColumnHeaderMouseClick;
            }
            hookedGrid = DataGridView;
            if (hookedGrid != null)
            {
                hookedGrid.DataBindingComplete += DataGridView_DataBindingComplete;
                hookedGrid.ColumnHeaderMouseClick += DataGridView_ColumnHeaderMouseClick;
            }
            base.OnDataGridViewChanged();
        }

        private void DataGridView_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Only a full reset, such as a new data source, clears the filter; item adds or
            // changes do not.
            if (e.ListChangedType == ListChangedType.Reset) ResetFilter();
        }
    }
}
