/*
 * Text column that creates ObjectivePartScoreColumnCell cells.
 */
using System.Windows.Forms;

namespace MarkFormsControl.Grid {
    /// <summary>
    /// 客观题单选时中，部分分列
    /// </summary>
    public class ObjectivePartScoreColumn : DataGridViewTextBoxColumn {
        public ObjectivePartScoreColumn() : base() {
            CellTemplate = new ObjectivePartScoreColumnCell();
        }
    }
}
