/*
 * Pairs a paper subject id with its title, both set by the constructor.
 */
namespace MarkEntity.EntityClient
{
    /// <summary>
    /// 试卷科目
    /// </summary>
    public class PaperSubject
    {
        public long PaperSubjectId { get; set; }
        public string PaperSubjectTitle { get; set; } = "";
        public PaperSubject(long paperSubjectId, string paperSubjectTitle)
        {
            PaperSubjectId = paperSubjectId;
            PaperSubjectTitle = paperSubjectTitle;
        }
    }
}
