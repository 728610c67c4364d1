/*
 * Provides a text column whose cells are DataGridViewCustomWarnCell, and its CellTemplate setter
 * ignores any other value, null included. It also publishes a gold pair of colors as shared static
 * values.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    public class CustomWarnColumn : DataGridViewTextBoxColumn
    {
        public static readonly Color BackColor = Color.Gold;
        public static readonly Color SelectionBackColor = Color.Goldenrod;
        public CustomWarnColumn()
        {
            this.CellTemplate = new DataGridViewCustomWarnCell();
        }

        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            set
            {
                if (!(value is DataGridViewCustomWarnCell)) return;
                base.CellTemplate = value;
            }
        }
    }
}
