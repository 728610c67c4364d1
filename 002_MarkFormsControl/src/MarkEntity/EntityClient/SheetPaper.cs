using System;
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
        public long TestPaperId { get; set; }
        public string SheetBlockTitle { get; set; } = "";
        public bool IsDefault { get; set; }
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
        public TestPaperRoster() { }
        public TestPaperRoster(DataRow row)
        {
            TestPaperId = Convert.ToInt64(row["test_paper_id"]);
            ExamNumber = row["exam_number"].ToString();
            StudentTitle = row["student_title"].ToString();
            SchoolId = row["school_id"] is DBNull ? 0 : Convert.ToInt64(row["school_id"]);
            ExamRoom = row["exam_room"].ToString();
            SeatNumber = row["seat_number"].ToString();
            if (row.Table.Columns.Contains("school_title")) SchoolTitle = row["school_title"].ToString();
        }
        public long TestPaperId { get; set; }
        public string ExamNumber { get; set; }
        public string StudentTitle { get; set; }
        public long SchoolId { get; set; }
        public string SchoolTitle { get; set; }
        public string ExamRoom { get; set; }
        public string SeatNumber { get; set; }
    }
}
