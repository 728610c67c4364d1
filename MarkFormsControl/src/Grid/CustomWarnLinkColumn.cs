/*
 * Provides a link column whose cells are DataGridViewCustomWarnLinkCell. Its CellTemplate setter
 * passes null to the base but ignores any other cell type.
 */
using System.Windows.Forms;
namespace MarkFormsControl.Grid
{
    public class CustomWarnLinkColumn : DataGridViewLinkColumn
    {
        public CustomWarnLinkColumn()
        {
            this.CellTemplate = new DataGridViewCustomWarnLinkCell();
        }
        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            set
            {
                DataGridViewCustomWarnLinkCell cell = value as DataGridViewCustomWarnLinkCell;
                if (value != null && cell == null) return;
                base.CellTemplate = value;
            }
        }
    }
}
