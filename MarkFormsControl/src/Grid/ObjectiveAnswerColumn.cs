/*
 * Read-only text column whose cells are ObjectiveAnswerColumnCell, with a helper that widens the
 * column to fit the row with the most answer options.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace MarkFormsControl.Grid {
    /// <summary>
    /// 客观题答案列
    /// </summary>
    public class ObjectiveAnswerColumn : DataGridViewTextBoxColumn {
        public ObjectiveAnswerColumn() : base() {
            CellTemplate = new ObjectiveAnswerColumnCell();
            this.ReadOnly = true;
        }
        /// <summary>
        /// Each option button is one row-height square plus a 1px gap. With a row height of 22 and
        /// options "A,B,C,D", the width is 4 × 23 = 92. An empty list leaves the width unchanged.
        /// </summary>
        public void autoWidth(IList<MarkEntity.EntityClient.Objective> list) {
            if (DataGridView == null) {
                return;
            }

            int height = DataGridView.RowTemplate.Height;
            int max = 0;
            foreach (MarkEntity.EntityClient.Objective obj in list) {
                int size = obj.ObjectiveOption.Split(',').Length * (height + 1);
                if (size > max) {
                    max = size;
                }
            }
            if (max != 0) {
                this.Width = max;
            }
        }
    }
}
