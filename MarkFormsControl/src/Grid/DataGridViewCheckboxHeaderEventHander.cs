/*
 * Handler signature that receives the sender and a single boolean Checked state.
 */
namespace MarkFormsControl.Grid
{
    public delegate void DataGridViewCheckboxHeaderEventHander(object sender, bool Checked);
}
