/*
 * Edits one imported roster row's elective subjects as a comma-separated list.
 */
using System.Collections.Generic;
using System.Linq;

namespace MarkEntity.EntityClient
{
    /// <summary>
    /// 导入的考生名单一行；PreSubject 为逗号分隔的选考科目
    /// </summary>
    public class TestPaperRosterImport
    {
        public string PreSubject { get; set; } = "";

        /// <summary>
        /// 有该科目则去掉，没有则加上
        /// </summary>
        public void ChangeSubject(string subject)
        {
            // Null counts as empty, and empty entries are dropped, so ",A,,B" becomes A and B.
            List<string> subjects = (PreSubject ?? "").Split(',').Where(s => s.Length > 0).ToList();
            // Toggling B on "A,B" gives "A"; toggling C gives "A,B,C". Only the first copy of a
            // duplicate is removed.
            if (!subjects.Remove(subject)) subjects.Add(subject);
            PreSubject = string.Join(",", subjects);
        }
    }
}
