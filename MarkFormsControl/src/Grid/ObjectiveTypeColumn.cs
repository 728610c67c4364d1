/*
 * Read-only text column that creates ObjectiveTypeColumnCell cells.
 */
using System.Windows.Forms;

namespace MarkFormsControl.Grid {
    /// <summary>
    /// 客观题题型
    /// </summary>
    public class ObjectiveTypeColumn : DataGridViewTextBoxColumn {
        public ObjectiveTypeColumn() : base() {
            CellTemplate = new ObjectiveTypeColumnCell();
            this.ReadOnly = true;
        }
    }
}
