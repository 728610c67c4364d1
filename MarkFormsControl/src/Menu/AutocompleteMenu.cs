using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.Menu
{
    /// <summary>
    /// Drop-down list shown under a text box while typing. A TextBoxValue target supplies its rows
    /// from its Sql/SqlEmpty.
    /// </summary>
    public class AutocompleteMenu : Component
    {
        private readonly ListBox list = new ListBox();
        private readonly Timer timer = new Timer();
        private readonly List<Control> targets = new List<Control>();

        public AutocompleteMenu()
        {
            list.Visible = false;
            list.TabStop = false;
            // Off, so the height set in ShowList is kept exactly.
            list.IntegralHeight = false;
            // A click selects a row only when ClickSelected is set.
            list.MouseClick += (s, e) => { if (ClickSelected) selectCurrent(); };
            // One-shot: the timer stops before the list is filled.
            timer.Tick += (s, e) => { timer.Stop(); ShowList(); };
        }

        /// <summary>Delay in milliseconds between a key press and the list appearing.</summary>
        public int AppearInterval { get => timer.Interval; set => timer.Interval = Math.Max(1, value); }
        /// <summary>One click on a row selects it.</summary>
        public bool ClickSelected { get; set; }
        public AutocompleteColors Colors { get; set; }
        public Font Font { get => list.Font; set => list.Font = value; }
        public ImageList ImageList { get; set; }
        public bool IsEnterShowEmpty { get; set; }
        public string[] Items { get; set; } = new string[0];
        public Size MaximumSize { get; set; } = new Size(260, 300);
        /// <summary>The text box the list currently belongs to.</summary>
        public Control TargetControlWrapper { get; set; }
        /// <summary>
        /// The list also needs a parent, since it is shown only after being added to a form.
        /// </summary>
        public bool Visible => list.Visible && list.Parent != null;

        /// <summary>
        /// Attaches menu to target, or detaches target when menu is null.
        /// </summary>
        public void SetAutocompleteMenu(Control target, AutocompleteMenu menu)
        {
            // Handlers are removed first, so attaching a target twice does not subscribe twice.
            // menu is only tested for null; this instance does the handling.
            target.KeyDown -= target_KeyDown;
            target.KeyPress -= target_KeyPress;
            target.LostFocus -= target_LostFocus;
            targets.Remove(target);
            if (menu == null)
            {
                return;
            }
            targets.Add(target);
            target.KeyDown += target_KeyDown;
            target.KeyPress += target_KeyPress;
            target.LostFocus += target_LostFocus;
        }

        /// <summary>
        /// Fills the list for the current target's text and shows it under the target.
        /// </summary>
        public void ShowList()
        {
            var target = TargetControlWrapper;
            if (target == null || target.IsDisposed)
            {
                return;
            }
            string text = target.Text;
            // Only a TextBoxValue supplies rows. Any other control gets none, so the list hides.
            var items = (target as TextBoxValue)?.GetItems(text) ?? new List<AutocompleteItem>();
            if (items.Count == 0)
            {
                Hide();
                return;
            }
            // The list is added to the form so it is not clipped by the target's container.
            Control host = target.FindForm() ?? target.Parent;
            if (host == null)
            {
                return;
            }
            list.BeginUpdate();
            list.Items.Clear();
            list.Items.AddRange(items.ToArray());
            list.EndUpdate();
            if (list.Parent != host)
            {
                host.Controls.Add(list);
            }
            // Placed just below the target, converted through screen coordinates.
            list.Location = host.PointToClient(target.PointToScreen(new Point(0, target.Height)));
            // At least 200 or the target's width, at most MaximumSize: a 150-wide box gives 200, a
            // 400-wide box gives 260.
            list.Width = Math.Min(MaximumSize.Width, Math.Max(target.Width, 200));
            // Rows times item height plus 4, capped: 5 rows of 13 pixels give 69.
            list.Height = Math.Min(MaximumSize.Height, list.ItemHeight * items.Count + 4);
            list.SelectedIndex = 0;
            list.Visible = true;
            list.BringToFront();
        }

        public void Hide()
        {
            timer.Stop();
            list.Visible = false;
        }

        private void target_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter and Escape do not restart the delay, so choosing or closing does not open the
            // list again.
            if (e.KeyChar == (char)Keys.Enter || e.KeyChar == (char)Keys.Escape)
            {
                return;
            }
            TargetControlWrapper = sender as Control;
            // Restarting the timer makes the list appear only once typing pauses for
            // AppearInterval.
            timer.Stop();
            timer.Start();
        }

        private void target_KeyDown(object sender, KeyEventArgs e)
        {
            TargetControlWrapper = sender as Control;
            if (!Visible)
            {
                // Delete raises no KeyPress, so while the list is hidden the delay is restarted
                // here for it and for Back.
                if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
                {
                    timer.Stop();
                    timer.Start();
                }
                return;
            }
            switch (e.KeyCode)
            {
                case Keys.Up:
                    list.SelectedIndex = Math.Max(0, list.SelectedIndex - 1);
                    break;
                case Keys.Down:
                    list.SelectedIndex = Math.Min(list.Items.Count - 1, list.SelectedIndex + 1);
                    break;
                case Keys.Enter:
                case Keys.Tab:
                    selectCurrent();
                    break;
                case Keys.Escape:
                    Hide();
                    break;
                default:
                    // Other keys go to the text box unchanged.
                    return;
            }
            // The list keys are consumed so they are not also typed into the text box.
            e.Handled = e.SuppressKeyPress = true;
        }

        private void target_LostFocus(object sender, EventArgs e)
        {
            // Focus lost to the list, or a click on it, keeps it open so the row can still be
            // chosen.
            if (!list.Focused && !list.ClientRectangle.Contains(list.PointToClient(Cursor.Position)))
            {
                Hide();
            }
        }

        private void selectCurrent()
        {
            // The item and target are read before Hide.
            var item = list.SelectedItem as AutocompleteItem;
            var target = TargetControlWrapper;
            Hide();
            if (item == null || target == null)
            {
                return;
            }
            if (target is TextBoxValue)
            {
                (target as TextBoxValue).SetItem(item);
            }
            else
            {
                target.Text = item.Text;
            }
            if (target is TextBoxBase)
            {
                (target as TextBoxBase).SelectionStart = target.Text.Length;
            }
            target.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
                list.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Type of the Colors property, which the designer sets to null.
    /// </summary>
    public class AutocompleteColors
    {
    }
}
