/*
 * Checks a sheet's exam number against the roster, stores read sheets in the data file and reads
 * them back. ReadDataSaveAction carries the value to check through a chained setter.
 * ReadDataCheckUser and SaveReadData run inside the caller's transaction, while GetReadDatas reads
 * outside one. A save rewrites the sheet row, replaces all of its answer rows, then brings the
 * paper's list of students that have sheets up to date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MarkBase.Entity;
using MarkBase.Result;
using MarkEntity.Enums;
using MarkEntity.Question;
using MarkEntity.Read;
using MarkInterface;
using static MarkService.Constants;

namespace MarkService;

// What a save changes on a sheet.
public class ReadDataSaveAction
{
	public string examNumber { get; private set; }
	/// <summary>
	/// Returns the same action so that setters can be chained.
	/// </summary>
	public ReadDataSaveAction ExamNumber(string value)
	{
		examNumber = value;
		return this;
	}
}

public static class DBHelper
{
	// Checks the action's exam number against the roster of the sheet's paper: 0 when it is one student's
	// and on no other sheet of this page, else 考号不存在, 未匹配学生 (another school's student) or 考号重复.
	public static ReturnRet ReadDataCheckUser(Transaction tran, ReadData rd, ReadDataSaveAction act)
	{
		// A null exam number is checked as the empty string.
		var en = act.examNumber ?? "";
		var tp = new DataPara("@tp", rd.TestPaperId);
		// Exactly one roster row means a single student; zero or several rows choose the error
		// below.
		var roster = DataHelper.ExecuteDataset(tran, "select school_id from mk_test_paper_roster where test_paper_id=@tp and exam_number=@en", tp, new DataPara("@en", en)).Tables[0];
		if (roster.Rows.Count == 0) return new ReturnRet(ReadErrorType.考号不存在, $"考号{en}不存在");
		if (roster.Rows.Count > 1) return new ReturnRet(ReadErrorType.考号重复, $"考号{en}在名单中有{roster.Rows.Count}个考生");
		// Another sheet with the same paper, exam number and page index, excluding this one by id,
		// is a duplicate. An unsaved sheet with id 0 is compared against every saved one.
		var other = DataHelper.ExecuteScalar(tran, "select user_sheet_pages_id from mk_user_sheet_pages where test_paper_id=@tp and exam_number=@en and page_index=@pi and user_sheet_pages_id<>@id limit 1",
			tp, new DataPara("@en", en), new DataPara("@pi", rd.PageIndex), new DataPara("@id", rd.UserSheetPagesId));
		if (other != null) return new ReturnRet(ReadErrorType.考号重复, $"考号{en}已经有答题卡");
		long school = Convert.ToInt64(roster.Rows[0][0]);
		// A sheet with SchoolId 0 accepts any school; otherwise the roster school must match, so
		// roster school 3 on a school 5 sheet gives 未匹配学生. The duplicate check runs first, so a
		// duplicate is reported instead of a wrong school.
		if (rd.SchoolId != 0 && school != rd.SchoolId) return new ReturnRet(ReadErrorType.未匹配学生, $"考号{en}不是本校考生");
		return new ReturnRet();
	}

	// Writes the sheet (state, messages, answers) to mk_user_sheet_pages; a new sheet gets its id.
	public static void SaveReadData(Transaction tran, IDatas datas, ReadData rd)
	{
		// One parameter array serves both the insert and the update. Messages are joined as code,
		// tab, text lines, the format that ReadData's row constructor splits back.
		var ps = new[] {
			new DataPara("@tp", rd.TestPaperId), new DataPara("@sb", rd.SheetBlockId), new DataPara("@school", rd.SchoolId),
			new DataPara("@en", rd.ExamNumber ?? ""), new DataPara("@pi", rd.PageIndex), new DataPara("@state", rd.ReadState),
			new DataPara("@msg", string.Join("\n", rd.ReadMessage.MessageDic.Select(m => m.Key + "\t" + m.Value))),
			new DataPara("@up", rd.isUpload ? 1 : 0), new DataPara("@ren", rd.ReadedExamNumber ? 1 : 0),
			new DataPara("@rf", rd.ReadedFolding ? 1 : 0), new DataPara("@nts", rd.NoTemplateScanning ? 1 : 0), new DataPara("@id", rd.UserSheetPagesId) };
		// Id 0 marks a sheet that has never been saved.
		if (rd.UserSheetPagesId == 0)
		{
			DataHelper.ExecuteNonQuery(tran, "insert into mk_user_sheet_pages (test_paper_id, sheet_block_id, school_id, exam_number, page_index, read_state_id, read_message, is_upload, readed_exam_number, readed_folding, no_template_scanning) values (@tp, @sb, @school, @en, @pi, @state, @msg, @up, @ren, @rf, @nts)", ps);
			// last_insert_rowid() is SQLite's id of the row just inserted on this connection, so
			// it must follow the insert directly. Storing it on rd makes later saves take the
			// update branch.
			rd.UserSheetPagesId = Convert.ToInt64(DataHelper.ExecuteScalar(tran, "select last_insert_rowid()"));
		}
		else
		{
			DataHelper.ExecuteNonQuery(tran, "update mk_user_sheet_pages set test_paper_id=@tp, sheet_block_id=@sb, school_id=@school, exam_number=@en, page_index=@pi, read_state_id=@state, read_message=@msg, is_upload=@up, readed_exam_number=@ren, readed_folding=@rf, no_template_scanning=@nts where user_sheet_pages_id=@id", ps);
		}
		var id = new DataPara("@id", rd.UserSheetPagesId);
		// Answers are replaced wholesale, so blocks removed from AnswersObj leave no stale rows.
		// The insert names no columns, so its twelve values must follow the table's column order.
		DataHelper.ExecuteNonQuery(tran, "delete from mk_user_sheet_answer where user_sheet_pages_id=@id", id);
		foreach (var u in rd.AnswersObj.Values)
		{
			DataHelper.ExecuteNonQuery(tran, "insert into mk_user_sheet_answer values (@id, @code, @type, @value, @string, @error, @identity, @proof, @batch, @diff, @x, @y)", id,
				new DataPara("@code", u.BlockCode), new DataPara("@type", (int)u.blockValueType), new DataPara("@value", u.BlockValue[0]),
				new DataPara("@string", u.BlockString ?? ""), new DataPara("@error", u.readErrorNumber), new DataPara("@identity", u.isIdentity ? 1 : 0),
				new DataPara("@proof", u.isProof ? 1 : 0), new DataPara("@batch", u.isProofBatch ? 1 : 0), new DataPara("@diff", u.DifferentValue ? 1 : 0),
				new DataPara("@x", u.blockPosX), new DataPara("@y", u.blockPosY));
		}
		// The students that have sheets.
		DataHelper.ExecuteNonQuery(tran, "delete from mk_user_sheet where test_paper_id=@tp and exam_number not in (select exam_number from mk_user_sheet_pages where test_paper_id=@tp)", ps[0]);
		// The delete above drops students with no sheet left; insert or ignore then adds this exam
		// number's roster student once. Only @tp and @en are used, so only ps[0] and ps[3] are
		// passed.
		DataHelper.ExecuteNonQuery(tran, "insert or ignore into mk_user_sheet (test_paper_id, exam_number, student_id) select test_paper_id, exam_number, student_id from mk_test_paper_roster where test_paper_id=@tp and exam_number=@en", ps[0], ps[3]);
	}

	// The sheets of a test paper as saved, with their answers.
	public static List<ReadData> GetReadDatas(long testPaperId)
	{
		var tp = new DataPara("@tp", testPaperId);
		// Two result sets: the paper's sheets in id order, and all their answers in block_code
		// order.
		var ds = DataHelper.ExecuteDataset("select * from mk_user_sheet_pages where test_paper_id=@tp order by user_sheet_pages_id;"
			+ "select a.* from mk_user_sheet_answer a join mk_user_sheet_pages p on a.user_sheet_pages_id=p.user_sheet_pages_id where p.test_paper_id=@tp order by a.block_code", tp);
		var list = ds.Tables[0].Rows.Cast<DataRow>().Select(r => new ReadData(r)).ToList();
		// Sheets are indexed by id so each answer row finds its sheet. A block code repeated on
		// one sheet keeps the last row.
		var byId = list.ToDictionary(r => r.UserSheetPagesId);
		foreach (DataRow a in ds.Tables[1].Rows)
		{
			var rd = byId[Convert.ToInt64(a["user_sheet_pages_id"])];
			rd.AnswersObj[Convert.ToInt16(a["block_code"])] = new UploadData(rd, Convert.ToInt16(a["block_code"]))
			{
				blockValueType = (RectValueType)Convert.ToInt32(a["value_type"]), BlockValue = new[] { Convert.ToInt32(a["block_value"]) },
				BlockString = a["block_string"].ToString(), readErrorNumber = Convert.ToInt32(a["read_error_number"]),
				isIdentity = Convert.ToInt32(a["is_identity"]) != 0, isProof = Convert.ToInt32(a["is_proof"]) != 0,
				isProofBatch = Convert.ToInt32(a["is_proof_batch"]) != 0, DifferentValue = Convert.ToInt32(a["different_value"]) != 0,
				blockPosX = Convert.ToSingle(a["pos_x"]), blockPosY = Convert.ToSingle(a["pos_y"]),
			};
		}
		return list;
	}
}
