/*
 * Three outcomes: hidden, visible, or visible and also selected.
 */
namespace MarkFormsControl.Menu
{
    public enum CompareResult
    {
        Hidden,
        Visible,
        VisibleAndSelected
    }
}
