namespace MarkFormsControl.Menu
{
    /// <summary>
    /// One row of the autocomplete list: MenuText is shown, Text goes into the text box.
    /// </summary>
    public class AutocompleteItem
    {
        public AutocompleteItem(string text, string menuText)
        {
            Text = text;
            MenuText = menuText;
        }

        public string Text { get; set; }
        public string MenuText { get; set; }
        public object Tag { get; set; }

        public override string ToString()
        {
            return MenuText ?? Text;
        }
    }
}
