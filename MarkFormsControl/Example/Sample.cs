/*
 * Creates the example project from scratch: it deletes the old data file and scan folder, stores
 * the test paper, sheet block, two parts, the areas from Layout, subjects, schools and roster in
 * one transaction, and reloads them as a Paper through Projects. Each entry of the sheets table
 * then becomes a ReadData through Read, is checked, matched against the roster when it has an exam
 * number, saved and drawn as a jpg in a second transaction, and the roster is written as an xlsx.
 * The areas list is shared by the inserts, Read and Draw, so block codes, rectangles and options
 * agree between stored data, answers and images. The first commit comes before the paper is
 * loaded, and the paper before any sheet is read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using MarkBase.Entity;
using MarkEntity.Enums;
using MarkEntity.Papers;
using MarkEntity.Question;
using MarkEntity.Read;
using MarkFunction;
using MarkService;
using static MarkService.Constants;

namespace MarkFormsControl.Example;

// The sample project: a new data file (the library applies its schema), a test paper whose sheet template has
// two single-sided pages, a roster across two schools, sixteen read sheets with errors, and their scans as jpg files.
static class Sample
{
	/// <summary>
	/// Ids the whole example uses; the form loads sheets and subjects by TestPaperId.
	/// </summary>
	public const long TestPaperId = 1, SheetBlockId = 1;
	/// <summary>
	/// Size of each drawn scan in pixels.
	/// </summary>
	public const int PageWidth = 800, PageHeight = 1130;
	/// <summary>
	/// Option i has bit value 1 &lt;&lt; i, so A=1, B=2, C=4, D=8.
	/// </summary>
	const string Options = "ABCD";

	// block code, page, type, parent, rectangle, value type, options, max marks, user code, title
	record struct AreaSpec(short Code, int Page, string Type, short? Parent, Rectangle Rect, RectValueType ValueType, string Options, int Max, bool UserCode, string Title);

	/// <summary>
	/// Initialized from Layout before the sheets table; Read and Draw both look areas up here.
	/// </summary>
	static readonly List<AreaSpec> areas = Layout();

	static List<AreaSpec> Layout()
	{
		// Top-level OMR blocks and the barcode, plus the absence row; option rows point to their
		// block through Parent.
		var specs = new List<AreaSpec>
		{
			new(1, 0, "omr", null, new Rectangle(60, 150, 240, 240), RectValueType.Exam_number, "0123456789", 0, true, "考号"),
			new(2, 0, "omr", null, new Rectangle(400, 150, 100, 30), RectValueType.Char, "缺", 0, false, "缺考"),
			new(21, 0, "option", 2, new Rectangle(400, 150, 100, 30), RectValueType.Char, "", 1, false, "缺考"),
			new(10, 0, "omr", null, new Rectangle(60, 450, 260, 200), RectValueType.SingleSelect, Options, 0, false, "单选题"),
			new(3, 1, "barcode", null, new Rectangle(60, 120, 360, 100), RectValueType.Exam_number, "", 0, true, "条码"),
			new(20, 1, "omr", null, new Rectangle(60, 300, 260, 120), RectValueType.MultiSelect, Options, 0, false, "多选题"),
		};
		// Six exam-number digit columns, codes 101 to 106 under block 1, 40 px apart, each 240
		// high for ten 24 px bubbles.
		for (short i = 0; i < 6; i++) specs.Add(new((short)(101 + i), 0, "option", 1, new Rectangle(60 + i * 40, 150, 30, 240), RectValueType.Exam_number, "", 1, false, null));
		// Five single-choice rows, codes 11 to 15 under block 10, titled 1 to 5, 40 px apart.
		for (short i = 0; i < 5; i++) specs.Add(new((short)(11 + i), 0, "option", 10, new Rectangle(60, 450 + i * 40, 260, 30), RectValueType.SingleSelect, "", 1, false, (i + 1).ToString()));
		// Three multi-choice rows on page 1, codes 16 to 18 under block 20, titled 6 to 8, with up
		// to 3 marks each.
		for (short i = 0; i < 3; i++) specs.Add(new((short)(16 + i), 1, "option", 20, new Rectangle(60, 300 + i * 40, 260, 30), RectValueType.MultiSelect, "", 3, false, (i + 6).ToString()));
		return specs;
	}

	// exam number, page, school of the scan batch, answers: exam number / barcode text, then the marks of the rows; an error the reader found on the scan.
	static readonly (string en, int page, long school, string code, string marks, int scanError)[] sheets =
	{
		("240101", 0, 1, "240101", "ABCDA", 0), ("240101", 1, 1, "240101", "AB,BCD,A", 0),
		("240102", 0, 1, "240102", "B,AC,A,C,D", 0), ("240102", 1, 1, "", "C,AD,B", 0),
		("240199", 0, 1, "240199", "ABDDC", 0), ("240201", 0, 2, "240201", "缺", 0),
		("240201", 1, 2, "240201", "A,ABCD,CD", 0), ("240202", 0, 2, "240202", "DCBAD", 0),
		("240202", 0, 2, "240202", "DCBAB", 0), ("240203", 1, 2, "2402?3", "B,B,B", 0),
		("240103", 1, 1, "240103", "D,A,C", ReadErrorType.试卷折角), ("240103", 0, 1, "240103", "CABDA", ReadErrorType.定位点错误),
		("240104", 0, 1, "240104", "DDCBA", ReadErrorType.图片尺寸错误), ("240204", 1, 2, "240204", "A,B,C", ReadErrorType.图片方向错误),
		("240203", 0, 1, "240203", "BADCB", ReadErrorType.学校错误), ("240202", 1, 2, "240202", "AB,C,D", ReadErrorType.其他错误),
	};

	public static Paper Create()
	{
		// The current helper is closed before DataHelper is pointed at the example file.
		DataHelper.Close();
		DataHelper = new SqliteHelper("example");
		// Deleting the file makes each run start from a new data file.
		if (File.Exists(DataHelper.FileName)) File.Delete(DataHelper.FileName);
		string scans = Path.Combine(DataHelper.Folder, DataHelper.Name);
		// The scan folder next to the data file, named after it, goes with all its jpg files.
		if (Directory.Exists(scans)) Directory.Delete(scans, true);
		var tran = DataHelper.Transaction;
		Insert(tran, "mk_test_paper", ("test_paper_id", TestPaperId), ("test_paper_title", "期中考试 数学"));
		Insert(tran, "mk_sheet_block", ("sheet_block_id", SheetBlockId), ("test_paper_id", TestPaperId), ("sheet_block_title", "数学答题卡"), ("is_default", 1),
			("per_read_count", 1), ("pixel_depth_scan", 8), ("scan_solution", 150));
		// Two parts, one per page.
		for (int p = 0; p < 2; p++) Insert(tran, "mk_paper_part", ("sheet_block_id", SheetBlockId), ("part_index", p));
		// One row per area; option_value lists each option's bit, "ABCD" giving "1,2,4,8" and the
		// ten digits "1,2,…,512", and is null for areas without options.
		foreach (var a in areas)
			Insert(tran, "mk_paper_area", ("sheet_block_id", SheetBlockId), ("block_code", a.Code), ("part_index", a.Page), ("area_type", a.Type), ("parent_code", a.Parent),
				("x", a.Rect.X), ("y", a.Rect.Y), ("width", a.Rect.Width), ("height", a.Rect.Height), ("value_type", (int)a.ValueType), ("option_string", a.Options),
				("option_value", a.Options.Length > 0 ? string.Join(",", a.Options.Select((_, i) => 1 << i)) : null), ("max_option_count", a.Max),
				("is_user_code", a.UserCode ? 1 : 0), ("title", a.Title));
		foreach (var (id, title) in new[] { (1, "物理"), (2, "历史") })
			Insert(tran, "mk_paper_subject", ("paper_subject_id", id), ("test_paper_id", TestPaperId), ("paper_subject_title", title));
		foreach (var (id, title) in new[] { (1, "第一中学"), (2, "实验中学") })
			Insert(tran, "bc_school", ("school_id", id), ("school_title", title));
		// student_id is the exam number as a number, the room "01" or "02" from the school, the
		// seat the last two digits: "240203" gets seat "03".
		foreach (var (en, name, school) in new[] { ("240101", "张三", 1), ("240102", "李四", 1), ("240103", "王五", 1), ("240201", "赵六", 2), ("240202", "孙七", 2), ("240203", "周八", 2), ("240104", "吴九", 1), ("240204", "郑十", 2) })
			Insert(tran, "mk_test_paper_roster", ("test_paper_id", TestPaperId), ("exam_number", en), ("student_id", long.Parse(en)), ("student_title", name),
				("school_id", school), ("exam_room", "0" + school), ("seat_number", en.Substring(4)));
		tran.Commit();

		var paper = Projects.getPaperBySheetBlockId(SheetBlockId).Data.paper;
		tran = DataHelper.Transaction;
		foreach (var s in sheets)
		{
			var rd = Read(paper, s.page, s.school, s.code, s.marks);
			rd.CheckErrorObject(paper);
			// Errors of the scan itself are added after the check.
			if (s.scanError != 0) rd.ReadMessage.Add(s.scanError);
			// Sheets with an unread exam number skip the roster check: the empty barcode on page 2
			// of 240102 and "2402?3" both leave it empty.
			if (rd.ExamNumber.Length > 0)
			{
				// A roster mismatch becomes one more message with the returned code and text.
				var ret = DBHelper.ReadDataCheckUser(tran, rd, new ReadDataSaveAction().ExamNumber(rd.ExamNumber));
				if (ret.isError()) rd.ReadMessage.Add(ret.Code, ret.Message);
			}
			DBHelper.SaveReadData(tran, null, rd);
			// Drawn under the name the form's Scan opens: picture path, "_", page index, ".jpg".
			Draw(rd, ReadFunc.GetLocalPicturePath(DataHelper, rd) + "_" + rd.PageIndex + ".jpg");
		}
		tran.Commit();
		// The roster file goes next to the data file for the Excel import tab.
		Roster(Path.Combine(DataHelper.Folder, "名单.xlsx"));
		return paper;
	}

	static void Insert(Transaction tran, string table, params (string column, object value)[] values) =>
		DataHelper.ExecuteNonQuery(tran, $"insert into {table} ({string.Join(", ", values.Select(v => v.column))}) values ({string.Join(", ", values.Select(v => "@" + v.column))})",
			values.Select(v => new DataPara(v.column, v.value)).ToArray());

	// The roster as a small Excel file (one sheet, inline strings) for the Excel import dialog.
	static void Roster(string file)
	{
		// Each roster row as strings: exam number, student name, school title.
		var rows = DataHelper.ExecuteDataset("select r.exam_number, r.student_title, s.school_title from mk_test_paper_roster r join bc_school s on r.school_id=s.school_id where r.test_paper_id=@tp",
			new DataPara("@tp", TestPaperId)).Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r.ItemArray.Select(v => v.ToString()).ToArray());
		// One spreadsheet row of inline-string cells in columns A, B, C…, with the text escaped
		// for XML: row 2 holds cells A2, B2 and C2.
		string Row(string[] v, int i) => $"<row r=\"{i}\">" + string.Concat(v.Select((c, j) => $"<c r=\"{(char)('A' + j)}{i}\" t=\"inlineStr\"><is><t>{System.Security.SecurityElement.Escape(c)}</t></is></c>")) + "</row>";
		const string ns = "http://schemas.openxmlformats.org/", rel = ns + "officeDocument/2006/relationships";
		// The package parts: content types, the package relation to the workbook, the workbook
		// with one sheet, its relation to the sheet, and the sheet with the header in row 1 and
		// data from row 2.
		var parts = new Dictionary<string, string>
		{
			["[Content_Types].xml"] = $"<Types xmlns=\"{ns}package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
				+ "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>",
			["_rels/.rels"] = $"<Relationships xmlns=\"{ns}package/2006/relationships\"><Relationship Id=\"r1\" Type=\"{rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
			["xl/workbook.xml"] = $"<workbook xmlns=\"{ns}spreadsheetml/2006/main\" xmlns:r=\"{rel}\"><sheets><sheet name=\"名单\" sheetId=\"1\" r:id=\"r1\"/></sheets></workbook>",
			["xl/_rels/workbook.xml.rels"] = $"<Relationships xmlns=\"{ns}package/2006/relationships\"><Relationship Id=\"r1\" Type=\"{rel}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
			["xl/worksheets/sheet1.xml"] = $"<worksheet xmlns=\"{ns}spreadsheetml/2006/main\"><sheetData>{Row(new[] { "考号", "姓名", "学校" }, 1)}{string.Concat(rows.Select((r, i) => Row(r, i + 2)))}</sheetData></worksheet>",
		};
		// Disposing the archive when the method ends writes the zip directory and closes the file.
		using var zip = new System.IO.Compression.ZipArchive(File.Create(file), System.IO.Compression.ZipArchiveMode.Create);
		// In Create mode only one entry can be open at a time, so each writer is disposed before
		// the next entry.
		foreach (var p in parts)
			using (var w = new StreamWriter(zip.CreateEntry(p.Key).Open())) w.Write(p.Value);
	}

	// A sheet as the reader hands it over: the user code's text and the raw marks of each option row.
	static ReadData Read(Paper paper, int page, long school, string code, string marks)
	{
		// A code containing '?' counts as unread and leaves ExamNumber empty, while the user-code
		// block keeps the text.
		var rd = new ReadData { TestPaperId = TestPaperId, SheetBlockId = SheetBlockId, PageIndex = page, SchoolId = school, ExamNumber = code.Contains('?') ? "" : code, ReadedExamNumber = true };
		// The page's user-code area: block 1 on page 0, the barcode 3 on page 1.
		var user = areas.First(a => a.Page == page && a.UserCode);
		rd.AnswersObj[user.Code] = new UploadData(rd, user.Code) { blockValueType = RectValueType.Exam_number, BlockString = code, isIdentity = true, blockPosX = user.Rect.X, blockPosY = user.Rect.Y };
		// The page's answer rows in list order: on page 0 the absence row 21 and then 11 to 15, on
		// page 1 rows 16 to 18.
		var rows = areas.Where(a => a.Page == page && a.Type == "option" && a.ValueType != RectValueType.Exam_number).ToList();
		// "缺" marks the sheet absent; marks with commas give one entry per row, others one
		// character per row: "AB,BCD,A" gives "AB", "BCD", "A", and "ABCDA" five letters.
		var marked = marks == "缺" ? new[] { "缺" } : marks.Contains(',') ? marks.Split(',') : marks.Select(c => c.ToString()).ToArray();
		for (int i = 0; i < rows.Count; i++)
		{
			var row = rows[i];
			// The absence row holds "缺" only on an absent sheet; the other rows are blank then,
			// and on page 0 take marked[i - 1] because the absence row comes first, so row 12 of
			// "B,AC,A,C,D" gets "AC".
			string m = row.ValueType == RectValueType.Char ? (marks == "缺" ? "缺" : "") : marks == "缺" ? "" : marked[i - (page == 0 ? 1 : 0)];
			string opts = ((AreaOmrOptions)paper.AreasObject[row.Code]).AreaOmr.OptionString;
			// BlockValue is the sum of the marked options' bits: "AC" with "ABCD" gives 1 + 4 = 5,
			// a blank row 0.
			rd.AnswersObj[row.Code] = new UploadData(rd, row.Code)
			{
				blockValueType = row.ValueType, BlockString = m, BlockValue = new[] { m.Sum(c => 1 << opts.IndexOf(c)) },
				blockPosX = row.Rect.X, blockPosY = row.Rect.Y,
			};
		}
		return rd;
	}

	// The scan of the sheet: printed bubbles, the marked ones filled, the barcode with its text.
	static void Draw(ReadData rd, string file)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		using var bmp = new Bitmap(PageWidth, PageHeight);
		using var g = Graphics.FromImage(bmp);
		using var font = new Font("WenQuanYi Zen Hei", 11);
		g.Clear(Color.White);
		g.DrawString($"期中考试 数学 答题卡 第{rd.PageIndex + 1}页", new Font(font.FontFamily, 18), Brushes.Black, 220, 40);
		foreach (var a in areas.Where(a => a.Page == rd.PageIndex))
		{
			// Titles go 22 px above the top-level areas.
			if (a.Type != "option" && a.Title != null) g.DrawString(a.Title, font, Brushes.Black, a.Rect.X, a.Rect.Y - 22);
			rd.AnswersObj.TryGetValue(a.Code, out var ud);
			// The barcode is drawn as six bars per character, 9 px apart, each 2 to 8 px wide from
			// (character + i) % 4 * 2, with the text below; an empty text draws no bars.
			if (a.Type == "barcode")
			{
				string text = ud?.BlockString ?? "";
				for (int i = 0, x = a.Rect.X; i < text.Length * 6 && text.Length > 0; i++, x += 9)
					g.FillRectangle(Brushes.Black, x, a.Rect.Y, 2 + (text[i / 6] + i) % 4 * 2, a.Rect.Height - 24);
				g.DrawString(text, font, Brushes.Black, a.Rect.X + 120, a.Rect.Bottom - 22);
			}
			if (a.Type != "option") continue;
			// The option row's block, for its options and title.
			var omr = areas.First(p => p.Code == a.Parent);
			// A digit column: col is 0 for code 101, and digit d is filled when character col of
			// the exam number is d, so for "240101" column 0 fills the 2.
			if (a.ValueType == RectValueType.Exam_number)
			{
				string en = rd.AnswersObj.TryGetValue(omr.Code, out var u) ? u.BlockString : "";
				int col = a.Code - 101;
				for (int d = 0; d < 10; d++)
					Bubble(g, font, new Rectangle(a.Rect.X + 3, a.Rect.Y + d * 24 + 4, 24, 16), d.ToString(), col < en.Length && en[col] == '0' + d);
				continue;
			}
			// Rows with their own title get a number label; the absence row shares its block's
			// title and gets none.
			if (a.Title != omr.Title) g.DrawString(a.Title + ".", font, Brushes.Black, a.Rect.X, a.Rect.Y + 5);
			// One bubble per option, 50 px apart, filled when bit i of BlockValue[0] is set; <<
			// binds tighter than &, so only that bit is tested.
			for (int i = 0; i < omr.Options.Length; i++)
				Bubble(g, font, new Rectangle(a.Rect.X + 40 + i * 50, a.Rect.Y + 6, 36, 18), omr.Options[i].ToString(), ud != null && (ud.BlockValue[0] & 1 << i) != 0);
		}
		bmp.Save(file, ImageFormat.Jpeg);
	}

	/// <summary>
	/// An outlined box with its label; a marked one is filled over it.
	/// </summary>
	static void Bubble(Graphics g, Font font, Rectangle r, string text, bool marked)
	{
		g.DrawRectangle(Pens.DimGray, r);
		g.DrawString(text, font, Brushes.DimGray, r.X + r.Width / 2 - 7, r.Y - 2);
		if (marked) g.FillRectangle(Brushes.Black, r);
	}
}
