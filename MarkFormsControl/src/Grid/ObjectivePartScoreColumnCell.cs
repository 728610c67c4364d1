/*
 * Part-score cell for objective questions. A value written into a multiple-choice row also sets
 * that Objective's ScoreType and PartScore. Single-choice rows are painted light gray, and setting
 * a value on them leaves the Objective untouched.
 */
using MarkEntity.EntityClient;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.Grid {
    /// <summary>
    /// 客观题部分分表格架
    /// </summary>
    public class ObjectivePartScoreColumnCell : DataGridViewTextBoxCell {
        public ObjectivePartScoreColumnCell() : base() {
        }

        /// <summary>
        /// 设定セルに値を設定する
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override bool SetValue(int rowIndex, object value) {
            if (DataGridView == null || DataGridView.DataSource == null) {
                return base.SetValue(rowIndex, value);
            }
            IList<Objective> list = DataGridView.DataSource as IList<Objective>;
            // Only bound rows that exist in the list and are not single choice (MaxOptionCount
            // other than 1) update the Objective.
            if (list != null && list.Count > rowIndex && list[rowIndex].MaxOptionCount != 1) {
                Objective objective = list[rowIndex];
                decimal partScore;
                decimal.TryParse(value.ToString(), out partScore);
                // A non-zero part score sets ScoreType 2. Zero, or text that does not parse
                // (TryParse gives 0), sets ScoreType 1 with PartScore 0.
                if (partScore != 0) {
                    objective.ScoreType = 2;
                    objective.PartScore = partScore;
                } else {
                    objective.ScoreType = 1;
                    objective.PartScore = partScore;
                }
            }

            // The base call runs in every case, so the grid's own cell value is stored whatever
            // happened to the Objective.
            return base.SetValue(rowIndex, value);
        }

        /// <summary>
        /// 绘制处理
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
            //如果是单选题，变灰色。
            IList<Objective> list = DataGridView.DataSource as IList<Objective>;
            // Changing cellStyle before the base paint grays the background of single-choice rows
            // without changing their value.
            if(list != null && list.Count >= rowIndex + 1 && list[rowIndex].MaxOptionCount == 1) {
                cellStyle.BackColor = Color.LightGray;
            }
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);//绘制有关セル
        }
    }
}
