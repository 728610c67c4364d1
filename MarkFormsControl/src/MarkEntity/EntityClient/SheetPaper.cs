/*
 * Plain holders for a test paper, a sheet block and the sheet paper that links them to a Paper.
 * Also holds one roster row read from a DataRow.
 */
using System.Data;
using MarkEntity.Papers;

namespace MarkEntity.EntityClient
{
    /// <summary>
    /// 试卷（科目）
    /// </summary>
    public class TestPaper
    {
        public long TestPaperId { get; set; }
        public string TestPaperTitle { get; set; } = "";
    }

    /// <summary>
    /// 答题卡：试卷的一种卡型，带模板
    /// </summary>
    public class SheetBlock
    {
        public long SheetBlockId { get; set; }
    }

    /// <summary>
    /// 答题卡及其模板和所属试卷
    /// </summary>
    public class SheetPaper
    {
        public Paper paper;
        public TestPaper testPaper;
        public SheetBlock sheetBlock;
    }

    /// <summary>
    /// 考生名单一行
    /// </summary>
    public class TestPaperRoster
    {
        public TestPaperRoster(DataRow row)
        {
            // The row must have exam_number and student_title columns, or the indexer throws; a
            // DBNull value becomes an empty string.
            ExamNumber = row["exam_number"].ToString();
            StudentTitle = row["student_title"].ToString();
        }
        public string ExamNumber { get; set; }
        public string StudentTitle { get; set; }
    }
}
