/*
 * Runs the data layer against a real SQLite file: each test gets a fresh database in its own temp
 * folder, installed as the shared `Constants.DataHelper` and seeded with `Rows`, and the folder is
 * deleted when the test ends. The tests then go through the services that read that shared helper.
 * They read a paper and its areas back, look up the roster, save and reload sheets inside
 * transactions, fill the correction panel's student list, check and set answer values, and
 * recompute a sheet's error bits. Because the helper is one static, every test that sets it
 * belongs to the non-parallel `MarkData` collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MarkBase.Entity;
using MarkEntity.Enums;
using MarkEntity.Papers;
using MarkEntity.Question;
using MarkEntity.Read;
using MarkFormsControl;
using MarkFormsControl.ErrorCorrection;
using MarkFunction;
using MarkService;
using Xunit;
using static Tests.MarkFormsControl.CorrectionBench;

namespace Tests.MarkFormsControl
{
	// The services share MarkService.Constants.DataHelper: tests that set it run in this collection.
	[CollectionDefinition("MarkData", DisableParallelization = true)]
	public class MarkDataCollection { }

	/// <summary>
	/// Every test gets a new instance, so the constructor and `Dispose` wrap each test with its own
	/// database.
	/// </summary>
	[Collection("MarkData")]
	public class DataTests : IDisposable
	{
		// Paper 1 (语文): sheet block 11 (default, two parts read one at a time) and 12; paper 2 (数学): block 21.
		const string Rows = @"
insert into mk_test_paper values (1, '语文'), (2, '数学');
insert into mk_sheet_block values (11, 1, 'A卡', 1, 1, 8, 200), (12, 1, 'B卡', 0, 1, 8, 200), (21, 2, '数学卡', 1, 1, 1, 300);
insert into mk_paper_part values (11, 0, 0), (11, 1, 1), (21, 0, 0);
insert into mk_paper_area (sheet_block_id, block_code, part_index, area_type, parent_code, x, y, width, height, value_type, option_string, option_value, max_option_count, paper_sets, is_user_code, title) values
 (11, 1, 0, 'omr', null, 10, 10, 200, 60, 0, 'ABCD', null, 0, null, 0, '单选'),
 (11, 2, 0, 'option', 1, 10, 10, 200, 30, 0, '', null, 1, null, 0, '1'),
 (11, 3, 0, 'option', 1, 10, 40, 200, 30, 0, '', null, 1, null, 0, '2'),
 (11, 4, 0, 'omr', null, 10, 80, 200, 30, 1, 'ABCD', '1,2,4,8', 0, null, 0, null),
 (11, 5, 0, 'option', 4, 10, 80, 200, 30, 0, '', null, 0, null, 0, '3'),
 (11, 6, 0, 'omr', null, 300, 10, 120, 200, 6, '0123456789', null, 0, null, 1, '考号'),
 (11, 7, 0, 'option', 6, 300, 10, 30, 200, 0, '', null, 1, null, 0, null),
 (11, 8, 0, 'option', 6, 330, 10, 30, 200, 0, '', null, 1, null, 0, null),
 (11, 9, 0, 'option', 6, 360, 10, 30, 200, 0, '', null, 1, null, 0, null),
 (11, 10, 0, 'option', 6, 390, 10, 30, 200, 0, '', null, 1, null, 0, null),
 (11, 11, 1, 'barcode', null, 20, 20, 300, 80, 0, '', null, 0, null, 1, '条码'),
 (11, 12, 0, 'omr', null, 500, 10, 20, 20, 2, '缺', null, 0, null, 0, null),
 (11, 13, 0, 'option', 12, 500, 10, 20, 20, 0, '', null, 1, null, 0, '缺考'),
 (11, 14, 0, 'omr', null, 500, 40, 20, 20, 3, '弊', null, 0, null, 0, null),
 (11, 15, 0, 'option', 14, 500, 40, 20, 20, 0, '', null, 1, null, 0, '舞弊'),
 (11, 16, 0, 'omr', null, 500, 70, 40, 20, 4, '语数', null, 0, '1:11,2:21', 0, null),
 (11, 17, 0, 'option', 16, 500, 70, 40, 20, 0, '', null, 1, null, 0, '科目'),
 (11, 18, 1, 'handmark', null, 20, 200, 300, 100, 7, '', null, 0, null, 0, '作文');
insert into bc_school values (1, '一中'), (2, '二中');
insert into mk_test_paper_roster (test_paper_id, exam_number, student_id, student_title, school_id, exam_room, seat_number) values
 (1, '20240001', 101, '张三', 1, '01', '1'), (1, '20240002', 102, '李四', 1, '01', '2'), (1, '20240003', 103, '王五', 2, '02', '1'),
 (1, '20240009', 109, '赵六', 1, '01', '9'), (1, '20240009', 110, '钱七', 1, '01', '10');
insert into mk_paper_subject values (1, 1, '语文'), (2, 1, '作文'), (3, 2, '数学');";

		/// <summary>
		/// A new GUID per instance keeps one test's data file from meeting another's leftovers.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "datatests-" + Guid.NewGuid().ToString("N"));
		readonly SqliteHelper db;

		public DataTests()
		{
			// Stores the helper both in the static the services read and in `db`, which the tests
			// use for direct SQL and transactions.
			db = Constants.DataHelper = new SqliteHelper("t", dir);
			// The seed runs as one multi-statement batch, before any service is asked for a paper.
			db.ExecuteNonQuery(null, Rows);
		}

		public void Dispose()
		{
			// The connection is closed first, so the data file is no longer held when the folder
			// is deleted recursively.
			db.Close();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Unwraps `.Data` without checking for an error result, so it is only meant for the seeded
		/// sheet blocks 11 and 21.
		/// </summary>
		static Paper Paper(long block = 11) => Constants.Projects.getPaperBySheetBlockId(block).Data.paper;

		[Fact]
		public void PaperIsReadBackWithItsAreas()
		{
			Assert.True(File.Exists(Path.Combine(dir, "t_data.db")));
			var sp = Constants.Projects.getDefaultPaperByTestPaperId(1).Data;
			Assert.Equal((11L, "语文", 1), (sp.sheetBlock.SheetBlockId, sp.testPaper.TestPaperTitle, sp.paper.PerReadCount));
			var paper = sp.paper;
			// The count of 2 comes from the two `mk_paper_part` rows of block 11; 8 and 200 are
			// that block's scan columns.
			Assert.Equal((2, 8, 200), (paper.Count, paper.ScanPara.PixelDepthScan, paper.ScanPara.ScanSolution));
			Assert.True(paper[1].IsHorizontal);
			Assert.Equal(new[] { 0, 1 }, paper.PaperSheet.Keys.ToArray());
			Assert.Equal(18, paper.AreasObject.Count);
			// Area 3 is an `option` row whose `parent_code` is 1. It is built as an
			// `AreaOmrOptions` linked to the same object as area 1, and area 1's options are areas
			// 2 and 3 in code order.
			var row = Assert.IsType<AreaOmrOptions>(paper.AreasObject[3]);
			Assert.Equal((1, new System.Drawing.Rectangle(10, 40, 200, 30), 0), (row.MaxOptionCount, row.Rect, row.Part.PartIndex));
			Assert.Same(paper.AreasObject[1], row.AreaOmr);
			Assert.Equal(new short[] { 2, 3 }, row.AreaOmr.Options.Select(o => o.BlockCode));
			// The option values "1,2,4,8" of area 4 are parsed into numbers: 1+2+4+8 = 15.
			Assert.Equal((RectValueType.MultiSelect, 15), (((AreaOmr)paper.AreasObject[4]).RectValueType, ((AreaOmr)paper.AreasObject[4]).OptionValue.Sum()));
			// `paper_sets` "1:11,2:21" becomes a map, so key 2 gives sheet block 21.
			Assert.Equal(21, ((AreaOmr)paper.AreasObject[16]).PaperSets[2]);
			Assert.IsType<AreaBarcode>(paper.AreasObject[11]);
			Assert.IsType<AreaHandMark>(paper.AreasObject[18]);
			// User-code areas are grouped by part: the exam-number grid 6 is in part 0 and the
			// barcode 11 in part 1.
			Assert.Equal(new short[] { 6 }, paper[0].AreasUserCode.Select(a => a.BlockCode));
			Assert.Equal(new short[] { 11 }, paper[1].AreasUserCode.Select(a => a.BlockCode));
			// Area 3 has the title "2"; code 19 has no area, so the code itself comes back as
			// text.
			Assert.Equal(("2", "19"), (paper.GetOmrTitle(3), paper.GetOmrTitle(19)));
			Assert.Equal(1, Paper(21).ScanPara.PixelDepthScan);
			// Unknown ids come back as error results rather than exceptions.
			Assert.True(Constants.Projects.getPaperBySheetBlockId(99).isError());
			Assert.True(Constants.Projects.getDefaultPaperByTestPaperId(9).isError());
		}

		[Theory]
		[InlineData("20240001", 0, 0)]
		[InlineData("20249999", 0, ReadErrorType.考号不存在)]
		[InlineData("20240009", 0, ReadErrorType.考号重复)]   // twice in the roster
		[InlineData("20240002", 0, ReadErrorType.考号重复)]   // on another sheet of this page
		[InlineData("20240002", 1, 0)]                       // another page
		[InlineData("20240003", 0, ReadErrorType.未匹配学生)] // another school's student
		public void RosterLookup(string examNumber, int pageIndex, int code)
		{
			// The sheet saved here holds 20240002 on page 0, the default, so it is what the
			// "another sheet" and "another page" cases compare against.
			DBHelper.SaveReadData(null, null, new ReadData { TestPaperId = 1, SheetBlockId = 11, ExamNumber = "20240002" });
			// The sheet's school is 1, which is why 王五 of school 2 gives 未匹配学生.
			var rd = new ReadData { TestPaperId = 1, SheetBlockId = 11, SchoolId = 1, PageIndex = pageIndex };
			var ret = DBHelper.ReadDataCheckUser(null, rd, new ReadDataSaveAction().ExamNumber(examNumber));
			Assert.Equal(code, ret.Code);
			// Every refusal message names the exam number that was checked; a pass has no such
			// message.
			Assert.Equal(code != 0, ret.Message?.Contains(examNumber) == true);
		}

		[Fact]
		public void SheetIsSavedAndReadBack()
		{
			var rd = new ReadData { TestPaperId = 1, SheetBlockId = 11, SchoolId = 1, PageIndex = 1, ExamNumber = "20240001", ReadedFolding = true };
			rd.ReadMessage.Add(ReadErrorType.试卷折角, "折角");
			var u = Answer(rd, 2, RectValueType.SingleSelect, 4, "C");
			u.blockPosX = 12.5f;
			u.isProof = true;
			// The first save is committed and the second rolled back, so the read-back must show
			// the first state.
			var tran = db.Transaction;
			DBHelper.SaveReadData(tran, null, rd);
			Assert.Single(DBHelper.GetReadDatas(1));   // a read inside the open transaction sees it
			tran.Commit();
			// The save assigns the generated row id back to the object.
			Assert.NotEqual(0, rd.UserSheetPagesId);
			rd.ExamNumber = "20240002";
			// Removing answer 2 and adding answer 5 changes the answer set, and the rollback must
			// undo both.
			rd.AnswersObj.Remove(2);
			Answer(rd, 5, RectValueType.MultiSelect, 9, "AD");
			tran = db.Transaction;
			DBHelper.SaveReadData(tran, null, rd);
			tran.Rollback();

			var back = Assert.Single(DBHelper.GetReadDatas(1));
			// `ReadState` 1024 and the message keyed by it both come from the folding error added
			// before the first save.
			Assert.Equal((rd.UserSheetPagesId, 11L, 1L, 1, "20240001", 1024, true), (back.UserSheetPagesId, back.SheetBlockId, back.SchoolId, back.PageIndex, back.ExamNumber, back.ReadState, back.ReadedFolding));
			Assert.Equal("折角", back.ReadMessage.MessageDic[1024]);
			var a = Assert.Single(back.AnswersObj.Values);
			Assert.Equal(((short)2, 4, "C", 12.5f, true, RectValueType.SingleSelect), (a.BlockCode, a.BlockValue[0], a.BlockString, a.blockPosX, a.isProof, a.blockValueType));
			// Each reloaded answer points back to the sheet that owns it.
			Assert.Same(back, a.ReadData);
			// The save also writes the roster's student id for the exam number (101 for 20240001)
			// into `mk_user_sheet`.
			Assert.Equal(101L, Convert.ToInt64(db.ExecuteScalar("select student_id from mk_user_sheet where exam_number=@en", new DataPara("en", "20240001"))));
			Assert.Empty(DBHelper.GetReadDatas(2));
		}

		[Fact]
		public void GivenRosterSqlRunsOnTheSchema()
		{
			DBHelper.SaveReadData(null, null, new ReadData { TestPaperId = 1, SheetBlockId = 11, ExamNumber = "20240001", PageIndex = 0 });
			DBHelper.SaveReadData(null, null, new ReadData { TestPaperId = 1, SheetBlockId = 11, ExamNumber = "20240001", PageIndex = 1 });
			DBHelper.SaveReadData(null, null, new ReadData { TestPaperId = 1, SheetBlockId = 11, ExamNumber = "20240002", PageIndex = 0 });
			// The view type is not public, so it is created by reflection, with `true` allowing
			// its non-public constructor.
			var corr = (CorrectionBase)Activator.CreateInstance(typeof(CorrectionBase).Assembly.GetType("MarkFormsControl.ErrorCorrection.CorrectionNoError"), true);
			corr.TestPaperId = 1;
			var box = new TextBoxValue();
			var setSql = typeof(CorrectionBase).GetMethod("SetSql", BindingFlags.NonPublic | BindingFlags.Instance);
			var getItems = typeof(TextBoxValue).GetMethod("GetItems", BindingFlags.NonPublic | BindingFlags.Instance);
			// Items are compared by their `Tag`, which holds the student name.
			string Names(string text) => string.Join(",", ((System.Collections.IEnumerable)getItems.Invoke(box, new object[] { text })).Cast<object>().Select(i => i.GetType().GetProperty("Tag").GetValue(i)));
			// `true` limits the list to unmatched students. Paper 1 has two parts, so a student
			// counts as matched only with a sheet for each page: 20240001 has both, 20240002 has
			// only page 0.
			setSql.Invoke(corr, new object[] { box, true });
			// Students still missing a page; 20240001 has both.
			Assert.Equal("李四,王五,赵六,钱七", Names("2024"));
			// An empty text: students without any sheet.
			Assert.Equal("王五,赵六,钱七", Names(""));
			// `false` lists the whole roster, filtered by the typed text.
			setSql.Invoke(corr, new object[] { box, false });
			Assert.Equal("张三", Names("张"));
		}

		[Fact]
		public void SubjectsTitlesParametersAndDates()
		{
			var subjects = Constants.Client.PaperSubjectService.getList(1).Data;
			Assert.Equal(new[] { "1语文", "2作文" }, subjects.Select(s => s.PaperSubjectId + s.PaperSubjectTitle));
			// An id missing from the table gives an empty title rather than null.
			Assert.Equal(("二中", "", "数学"), (TableTitles.GetTitleById("bc_school", 2), TableTitles.GetTitleById("bc_school", 7), TableTitles.GetTitleById("mk_test_paper", 2)));
			Assert.Null(SysParaService.GetValue("_OmrCorrectJBT"));
			// Saving a key twice replaces its value; the value is stored and read back as text.
			SysParaService.Save("_OmrCorrectJBT", 1);
			SysParaService.Save("_OmrCorrectJBT", 0);
			Assert.Equal("0", SysParaService.GetValue("_OmrCorrectJBT"));
			// The integer is taken as Unix seconds: 1709280000 is 2024-03-01 08:00 UTC.
			Assert.Equal(new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc), SqlFunc.intToDate(1709280000).ToUniversalTime());
			// The picture folder is built as data folder / database name / test paper id / sheet
			// id.
			Assert.Equal(Path.Combine(dir, "t", "1", "7"), ReadFunc.GetLocalPicturePath(db, new ReadData { TestPaperId = 1, UserSheetPagesId = 7 }));
		}

		[Fact]
		public void EveryRegisteredCorrectionCodeHasATitle()
		{
			var cc = new CorrectionControl();
			// Most collaborators are null here; `Init` alone registers the correction views in
			// `corrects`.
			cc.Init(null, new System.Windows.Forms.DataGridView(), null, 2, new MarkPictureBox(), false, null, null, null, null, null);
			var corrects = (System.Collections.IDictionary)typeof(CorrectionControl).GetField("corrects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cc);
			Assert.Equal(21, corrects.Count);
			foreach (int code in corrects.Keys)
				Assert.False(string.IsNullOrEmpty(ReadErrorType.Strings[code]), code.ToString());
			Assert.Equal("考号不存在", ReadErrorType.Strings[ReadErrorType.考号不存在]);
		}

		// The correction panel types an exam number: school by number, save in a transaction through the caller's handler.
		[Fact]
		public void TypedExamNumberIsCheckedAndSaved()
		{
			var cc = new CorrectionControl();
			// The first argument is the save handler the panel calls. Here it writes the sheet
			// inside the transaction it is given.
			cc.Init((tran, r, h) => { DBHelper.SaveReadData(tran, null, r); return null; }, new System.Windows.Forms.DataGridView(), null, 2, new MarkPictureBox(), true, null, null, null, null, null);
			cc.SetPaper(1, Paper());
			// The exam-number view is found among the panel's child controls by type name, because
			// its type is not public.
			var view = cc.Controls.OfType<CorrectionBase>().First(c => c.GetType().Name == "CorrectionNoError");
			var save = typeof(CorrectionBase).GetMethod("SaveUploadValue", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(ReadData), typeof(string) }, null);
			string Type(ReadData r, string value)
			{
				// Area 11 is the barcode marked as a user code, so typing into it goes through the
				// exam-number path.
				var u = Answer(r, 11, RectValueType.Exam_number);
				view.CurrentReadData = r;
				typeof(CorrectionBase).GetProperty("CurrentUploadData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, u);
				return (string)save.Invoke(view, new object[] { r, value });
			}
			// The sheet starts with school 2. The saved sheet has school 1, the school of roster
			// student 张三, which shows the school is taken from the number.
			var rd = new ReadData { TestPaperId = 1, SheetBlockId = 11, SchoolId = 2 };
			Assert.Null(Type(rd, "20240001"));
			var back = Assert.Single(DBHelper.GetReadDatas(1));
			Assert.Equal(("20240001", 1L, 0, "20240001"), (back.ExamNumber, back.SchoolId, back.ReadState, back.AnswersObj[11].BlockString));
		}

		[Theory]
		[InlineData(2, "b", null, 2, "B")]
		[InlineData(2, "AB", "单选", 0, "")]
		[InlineData(2, "E", "不是有效选项", 0, "")]
		[InlineData(6, "1234", null, 1234, "1234")]
		[InlineData(6, "12345", "超出范围", 0, "")]
		[InlineData(6, "12a4", "只能填写", 0, "")]
		[InlineData(11, "ab-1", null, 0, "ab-1")]
		public void SetBlockStringChecksTheOptions(short code, string value, string error, int blockValue, string blockString)
		{
			// Code 2 is an option row of the single-choice area 1 with options ABCD; code 6 is the
			// four-column exam-number grid; code 11 is the barcode, which takes any text and keeps
			// value 0.
			var u = Answer(new ReadData(), code, RectValueType.SingleSelect);
			// Two bits are set, so the success case can show that only the choice error is cleared
			// while the folding bit stays.
			u.readErrorNumber = ReadErrorType.选择题错误 | ReadErrorType.试卷折角;
			var ret = u.SetBlockString(value, Paper());
			if (error == null)
			{
				Assert.Null(ret);
				Assert.Equal((blockValue, blockString, ReadErrorType.试卷折角, true), (u.BlockValue[0], u.BlockString, u.readErrorNumber, u.isProof));
			}
			else
			{
				Assert.Contains(error, ret);
				// A refused value leaves the answer empty and unconfirmed rather than keeping the
				// old value.
				Assert.Equal((0, "", false), (u.BlockValue[0], u.BlockString, u.isProof));
			}
		}

		[Theory]
		[InlineData(13, 1, null, "缺")]
		[InlineData(13, 2, "超出范围", "")]
		[InlineData(3, 6, "单选", "")]
		[InlineData(6, 42, null, "42")]
		public void SetBlockIntChecksTheOptions(short code, int value, string error, string blockString)
		{
			// Code 13 is the option of the absent area, whose option string is the single
			// character "缺", so 1 gives "缺" and 2 is out of range.
			var u = Answer(new ReadData(), code, RectValueType.Char);
			var ret = u.SetBlockString(value, Paper());
			Assert.Equal(error == null, ret == null);
			if (error != null) Assert.Contains(error, ret);
			Assert.Equal(blockString, u.BlockString);
		}

		[Fact]
		public void CheckErrorObjectRecomputesTheBits()
		{
			var rd = new ReadData { TestPaperId = 1, SheetBlockId = 11 };
			rd.ReadMessage.Add(ReadErrorType.试卷折角 | ReadErrorType.条码错误 | ReadErrorType.科目错误);
			var single = Answer(rd, 2, RectValueType.SingleSelect, 3);
			// The answer's code is replaced by what the recheck finds, not OR-ed into it.
			single.readErrorNumber = ReadErrorType.标记错误;   // an answer holds one code: the one found replaces it
			var proofed = Answer(rd, 3, RectValueType.SingleSelect, 3);
			proofed.isProof = true;
			proofed.readErrorNumber = ReadErrorType.选择题错误;
			var multi = Answer(rd, 5, RectValueType.MultiSelect, 15);
			var exam = Answer(rd, 6, RectValueType.Exam_number);
			var barcode = Answer(rd, 11, RectValueType.Exam_number, 0, "12?4");
			var absent = Answer(rd, 13, RectValueType.Char, 1);
			var cheat = Answer(rd, 15, RectValueType.Digit, 0);
			var mark = Answer(rd, 18, RectValueType.HandWrite);
			mark.readErrorNumber = ReadErrorType.标记错误;
			var subject = Answer(rd, 17, RectValueType.FillBlank, 1);
			rd.CheckErrorObject(Paper());
			// Expected codes by answer: the unconfirmed single choice gets 1 and the confirmed one
			// 0; the multi-select with 15 is accepted; the empty exam number gets 2; the barcode
			// with "?" gets 16; the marked absent box gets 4; the handmark keeps a code.
			Assert.Equal(new[] { 1, 0, 0, 2, 16, 4, 0, 524288, 0 },
				new[] { single, proofed, multi, exam, barcode, absent, cheat, mark, subject }.Select(u => u.readErrorNumber));
			// The sheet state is the OR of the answer codes and the folding bit 1024.
			Assert.Equal(1 | 2 | 4 | 16 | 1024 | 524288, rd.ReadState);
			Assert.False(rd.IsEmptyObj());

			// Value 2 selects the second entry of `paper_sets`, sheet block 21, which is not this
			// sheet's block.
			subject.BlockValue[0] = 2;   // 数学: another sheet block
			exam.BlockString = "1234";
			rd.SetEmptyObj(Paper());
			Assert.True(rd.IsEmptyObj());
			Assert.Equal((0, ""), (single.BlockValue[0], single.BlockString));
			// After blanking, bits 1 and 2 drop out and 2048 is added.
			Assert.Equal(4 | 16 | 1024 | 2048 | 524288, rd.ReadState);
		}

		[Theory]
		[InlineData("2024####", "15", "20240015")]
		[InlineData("2024####", "20240007", "20240007")]
		[InlineData("", "15", "15")]
		public void ExamNumberIsFormatted(string format, string value, string expected)
		{
			// "15" fills the trailing "#" places as "0015" after the "2024" prefix. A value
			// already as long as the format is kept, and an empty format returns the value
			// unchanged.
			Assert.Equal(expected, new ExamNumberFormater().FormatUserCode(value, format));
		}
	}
}
