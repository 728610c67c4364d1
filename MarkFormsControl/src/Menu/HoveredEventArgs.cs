/*
 * Event data that holds one AutocompleteItem, settable only inside this assembly.
 */
using System;

namespace MarkFormsControl.Menu
{
    public class HoveredEventArgs : EventArgs
    {
        public AutocompleteItem Item { get; internal set; }
    }
}
