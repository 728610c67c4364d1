/*
 * Event data that bundles an AutocompleteItem, a Control and an EnterKey flag, all of which stay
 * publicly settable after construction.
 */
using System;
using System.Windows.Forms;


namespace MarkFormsControl.Menu
{
    public class SelectedEventArgs : EventArgs
    {
        /// <summary>
        /// The two-argument form chains to the full constructor, so EnterKey starts as false.
        /// </summary>
        public SelectedEventArgs(AutocompleteItem item, Control ctl) : this(item, ctl, false) { }

        public SelectedEventArgs(AutocompleteItem item, Control ctl, bool isEnterKey)
        {
            Item = item;
            Control = ctl;
            this.EnterKey = isEnterKey;
        }

        public AutocompleteItem Item { get; set; }
        public Control Control { get; set; }

        public bool EnterKey { get; set; }
    }
}
