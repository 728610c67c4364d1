using MarkEntity.Enums;

namespace MarkEntity.Constant;

public static class Global
{
	public static ParaSys ParaSys = new ParaSys();
	public static RunPara RunPara = new RunPara();
}

// System settings of the client.
public class ParaSys
{
	// Thumbnails of scanned sheets kept in view.
	public int ScanThumbCount { get; set; } = 3;
	// MathExpCharType bits: which codes the student-name lookup also matches.
	public uint CharacterCoding { get; set; } = (uint)MathExpCharType.汉字拼音;
	// Pattern a typed exam number is completed to ('#' a free digit), empty for none.
	public string ExamNumberFormat { get; set; } = "";
	// When not 0, an unknown exam number is also looked up by its last four digits within the school.
	public int ExamNumberRightLen { get; set; }
	// Where error navigation stops: 1 selected types only, 2 proofed, 4 batch-proofed, 8 empty, 16 all marked, 32 errors, 64 differing reads.
	public int CorrectJump { get; set; } = 32;
}

// Settings of the current run.
public class RunPara
{
	// Error codes dealt with in this run.
	public int DealAllType { get; set; } = 1048575;
}
