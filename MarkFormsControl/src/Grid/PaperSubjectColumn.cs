/*
 * Read-only subject column that loads and caches a test paper's subjects from PaperSubjectService.
 * It is shown only when the paper has more than one subject. InitSubject clears the cache and the
 * measured glyph width before reloading. GetDefaultPaperSubject returns the subject only when
 * there is exactly one.
 */
using MarkEntity.EntityClient;
using MarkFunction;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace MarkFormsControl.Grid {
    /// <summary>
    /// 试卷科目选择框列
    /// </summary>
    public class PaperSubjectColumn : DataGridViewTextBoxColumn {
        internal List<PaperSubject> paperSubjects;
        internal int maxWidth;
        internal float wordWidth = -1;
        public PaperSubjectColumn() : base() {
            CellTemplate = new PaperSubjectColumnCell();
            this.ReadOnly = true;
        }
        public void autoWidth(IList<Objective> list) {
            if (DataGridView == null) {
                return;
            }
            // Resizing is skipped while wordWidth holds the -1 sentinel, which InitSubject
            // restores. Otherwise the width is option count × (row height + 1).
            if (wordWidth == -1) {
                return;
            }
            int height = DataGridView.RowTemplate.Height;
            int max = 0;
            foreach (Objective obj in list) {
                int size = obj.ObjectiveOption.Split(',').Length * (height + 1);
                if (size > max) {
                    max = size;
                }
            }
            if (max != 0) {
                this.Width = max;
            }
        }

        /// <summary>
        /// 初始化科目列
        /// </summary>
        /// <param name="testPaperId"></param>
        public void InitSubject(long testPaperId) {
            // Clearing the cache first forces LoadPaperSubjects to query the service again for the
            // new paper.
            paperSubjects = null;
            this.wordWidth = -1;
            LoadPaperSubjects(testPaperId);
        }

        public MarkBase.Result.ReturnRet<List<PaperSubject>> LoadPaperSubjects(long testPaperId) {
            // Once the list exists, later calls return it without a service call, whichever
            // testPaperId is passed.
            if (paperSubjects != null) {
                return new MarkBase.Result.ReturnRet<List<PaperSubject>>(paperSubjects);
            }
            paperSubjects = new List<PaperSubject>();
            MarkBase.Result.ReturnRet<List<PaperSubject>> result = MarkService.Constants.Client.PaperSubjectService.getList(testPaperId);
            // On error the empty list stays cached, so later calls return it without retrying
            // until InitSubject clears it.
            if (result.isError()) {
                return new MarkBase.Result.ReturnRet<List<PaperSubject>>(result.Code, result.Message);
            }
            paperSubjects.AddRange(result.Data);
            // With one subject or none, the column is hidden.
            Visible = paperSubjects.Count > 1;
            return new MarkBase.Result.ReturnRet<List<PaperSubject>>(paperSubjects);
        }

        public PaperSubject GetDefaultPaperSubject() {
            // Returns null before loading, and also when the paper has zero or several subjects.
            if (paperSubjects == null || paperSubjects.Count != 1) {
                return null;
            }
            return paperSubjects[0];
        }
    }
}
