using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MarkEntity.Enums;
using MarkEntity.Papers;
using MarkEntity.Question;

namespace MarkEntity.Read;

// One read sheet (PerReadCount page sides) of a student: its answers by block code and its error state.
public class ReadData
{
	public ReadData() { }

	// A row of mk_user_sheet_pages.
	public ReadData(DataRow row)
	{
		UserSheetPagesId = Convert.ToInt64(row["user_sheet_pages_id"]);
		TestPaperId = Convert.ToInt64(row["test_paper_id"]);
		SheetBlockId = Convert.ToInt64(row["sheet_block_id"]);
		SchoolId = Convert.ToInt64(row["school_id"]);
		PageIndex = Convert.ToInt32(row["page_index"]);
		ExamNumber = row["exam_number"].ToString();
		ReadMessage.ReadState = Convert.ToInt32(row["read_state_id"]);
		foreach (var line in row["read_message"].ToString().Split('\n').Where(l => l.Contains('\t')))
			ReadMessage.MessageDic[int.Parse(line.Substring(0, line.IndexOf('\t')))] = line.Substring(line.IndexOf('\t') + 1);
		isUpload = Convert.ToInt32(row["is_upload"]) != 0;
		ReadedExamNumber = Convert.ToInt32(row["readed_exam_number"]) != 0;
		ReadedFolding = Convert.ToInt32(row["readed_folding"]) != 0;
		NoTemplateScanning = Convert.ToInt32(row["no_template_scanning"]) != 0;
	}

	public long UserSheetPagesId { get; set; }
	public long TestPaperId { get; set; }
	public long SheetBlockId { get; set; }
	public long SchoolId { get; set; }
	// Index of the sheet's first part in the paper.
	public int PageIndex { get; set; }
	public string ExamNumber { get; set; } = "";
	// 1 when ticked in the list.
	public int Selected { get; set; }
	public bool isUpload { get; set; }
	public bool ReadedExamNumber { get; set; }
	public bool ReadedFolding { get; set; }
	public bool NoTemplateScanning { get; set; }
	public Dictionary<short, UploadData> AnswersObj { get; } = new Dictionary<short, UploadData>();
	public ReadMessage ReadMessage { get; } = new ReadMessage();
	public int ReadState => ReadMessage.ReadState;

	// Recomputes the answers' error bits and the sheet's (answer bits, subject) from the values and the paper.
	public void CheckErrorObject(Paper paper)
	{
		int state = ReadMessage.ReadState & ~(ReadErrorType.AnswerErrors | ReadErrorType.科目错误);
		foreach (var ud in AnswersObj.Values)
		{
			ud.readErrorNumber = ud.CheckError(paper);
			state |= ud.readErrorNumber & ReadErrorType.AnswerErrors;
			// A subject-choice block whose marked subject is not this sheet's.
			if (!ud.isProof && paper.AreasObject.TryGetValue(ud.BlockCode, out var a) && a is AreaOmrOptions row
				&& row.AreaOmr.PaperSets?.Count > 0
				&& (!row.AreaOmr.PaperSets.TryGetValue(ud.BlockValue[0], out int block) || block != SheetBlockId))
				state |= ReadErrorType.科目错误;
		}
		ReadMessage.ReadState = state;
	}

	// Blanks every objective answer (a sheet the student left empty) and checks the sheet again.
	public void SetEmptyObj(Paper paper)
	{
		foreach (var ud in AnswersObj.Values.Where(IsObjective))
			ud.SetBlockString("", paper);
		isUpload = false;
		CheckErrorObject(paper);
	}

	// No objective answer is marked.
	public bool IsEmptyObj() => !AnswersObj.Values.Any(u => IsObjective(u) && u.BlockValue[0] != 0);

	static bool IsObjective(UploadData u) => u.blockValueType == RectValueType.SingleSelect || u.blockValueType == RectValueType.MultiSelect;

	// Moves the sheet to another subject; false when it is there already.
	public bool ChangeSubject(long testPaperId, long sheetBlockId)
	{
		if (TestPaperId == testPaperId && SheetBlockId == sheetBlockId) return false;
		SetExamPaperID(testPaperId, sheetBlockId);
		return true;
	}

	public void SetExamPaperID(long testPaperId, long sheetBlockId)
	{
		TestPaperId = testPaperId;
		SheetBlockId = sheetBlockId;
		isUpload = false;
	}

	// A new exam number: its duplicate/unknown errors go with the old one.
	public void SetExamNumber(string examNumber)
	{
		ExamNumber = examNumber ?? "";
		ReadMessage.Remove(ReadErrorType.考号重复 | ReadErrorType.考号不存在);
		isUpload = false;
	}
}
