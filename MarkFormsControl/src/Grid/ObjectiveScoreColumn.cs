/*
 * Text column that creates ObjectiveScoreColumnCell cells.
 */
using System.Windows.Forms;

namespace MarkFormsControl.Grid {
    /// <summary>
    /// 客观题得分列
    /// </summary>
    public class ObjectiveScoreColumn : DataGridViewTextBoxColumn {
        public ObjectiveScoreColumn() : base() {
            CellTemplate = new ObjectiveScoreColumnCell();
        }
    }
}
