/*
 * Read-only column of subject buttons whose cells are PaperPreSubjectColumnCell. It holds the
 * column-wide state those cells share: a fixed subject table, the measured glyph width and the
 * widest button row so far.
 */
using MarkEntity.EntityClient;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MarkFormsControl.Grid {
    /// <summary>
    /// 试卷预科目选择框列
    /// </summary>
    public class PaperPreSubjectColumn : DataGridViewTextBoxColumn {
        internal List<PaperSubject> paperSubjects;
        /// <summary>
        /// Maps each full subject name to the abbreviation drawn on its button. Cells check the
        /// full name against the cell value and pass it to ChangeSubject.
        /// </summary>
        internal static Dictionary<string, string> subjectTitles = new Dictionary<string, string>() {
            { "物理", "物" },
            { "化学", "化" },
            { "生物", "生" },
            { "政治", "政" },
            { "历史", "史" },
            { "地理", "地" },
        };
        /// <summary>
        /// Widest button row measured so far. getRects only ever grows the column to match it.
        /// </summary>
        internal int maxWidth;
        /// <summary>
        /// Width of one character cell in the grid font. -1 means it has not been measured, and the
        /// first Paint fills it in.
        /// </summary>
        internal float wordWidth = -1;
        public PaperPreSubjectColumn() : base() {
            CellTemplate = new PaperPreSubjectColumnCell();
            this.ReadOnly = true;
        }
    }
}
