namespace MarkFormsControl.Menu
{
    /// <summary>
    /// One row of the autocomplete list: MenuText is shown, Text goes into the text box.
    /// </summary>
    public class AutocompleteItem
    {
        public AutocompleteItem(string text) : this(text, text) { }

        public AutocompleteItem(string text, string menuText)
        {
            Text = text;
            MenuText = menuText;
        }

        public string Text { get; set; }
        public string MenuText { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// Items starting with the typed fragment are shown, an exact match is also selected.
        /// </summary>
        public virtual CompareResult Compare(string fragmentText)
        {
            if (string.IsNullOrEmpty(fragmentText) || Text == null || !Text.StartsWith(fragmentText, System.StringComparison.OrdinalIgnoreCase))
            {
                return CompareResult.Hidden;
            }
            return Text.Length == fragmentText.Length ? CompareResult.VisibleAndSelected : CompareResult.Visible;
        }

        public override string ToString()
        {
            return MenuText ?? Text;
        }
    }
}
