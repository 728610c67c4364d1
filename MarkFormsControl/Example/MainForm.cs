/*
 * Sets up a demo window that puts the library's marking controls on seven tabs over one sample
 * paper and its read sheets, and writes to a status line what each library callback or call
 * reported. Main builds the sample first through Sample.Create, which points DataHelper at a new
 * data file, so it must run before the form's constructor reads the sheets through DBHelper. Each
 * tab method returns the controls of one TabPage and works on the shared paper, the one Sheets
 * collection whose filtered Rows feed the sheet grids, and the Say log. The correction tab joins a
 * CorrectionControl, a sheet grid and a picture box, and hands the library its hooks, among them
 * ReadDataChange for saving a changed sheet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MarkBase.Entity;
using MarkEntity.EntityClient;
using MarkEntity.Enums;
using MarkEntity.Keys;
using MarkEntity.Papers;
using MarkEntity.Question;
using MarkEntity.Read;
using MarkFormsControl.ErrorCorrection;
using MarkFormsControl.Grid;
using MarkFunction;
using MarkService;
using static MarkService.Constants;

namespace MarkFormsControl.Example;

static class Program
{
	/// <summary>
	/// Windows Forms needs a single-threaded apartment on the UI thread, among other things for the
	/// clipboard that the paste button uses.
	/// </summary>
	[STAThread]
	static void Main(string[] args)
	{
		// Visual styles have to be switched on before the first control is created, so this comes
		// before the form and its tabs are built.
		Application.EnableVisualStyles();
		// Sample.Create runs first, as the argument, and returns the paper loaded from the freshly
		// written data file.
		var form = new MainForm(Sample.Create());
		// An optional argument opens that tab (0 the first).
		if (args.Length > 0) form.Tabs.SelectedIndex = int.Parse(args[0]);
		Application.Run(form);
	}
}

// The library's controls on the tabs of a KMenuTabControl; the status line shows what the library asked of the caller.
class MainForm : Form
{
	/// <summary>
	/// Every tab reads its areas, titles and scan settings from this paper.
	/// </summary>
	readonly Paper paper;
	/// <summary>
	/// All read sheets of the test paper; the grids bind to its filtered Rows, while the picture,
	/// OMR and thumbnail tabs index the full list.
	/// </summary>
	readonly Sheets sheets;
	readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 26, BorderStyle = BorderStyle.Fixed3D };
	/// <summary>
	/// Public so Main can pick the starting tab.
	/// </summary>
	public readonly KMenuTabControl Tabs = new KMenuTabControl { Dock = DockStyle.Fill };

	public MainForm(Paper paper)
	{
		this.paper = paper;
		// Loaded once here, so every tab and the correction view work on the same ReadData
		// objects.
		sheets = new Sheets(DBHelper.GetReadDatas(Sample.TestPaperId));
		Text = "MarkFormsControl 示例 — " + DataHelper.FileName;
		Font = new Font("WenQuanYi Zen Hei", 9);
		ClientSize = new Size(1280, 860);
		// Tabs goes in before the status label: the later control sits lower in the z-order and is
		// docked first, so the label takes its strip at the bottom and the Fill tab control the
		// rest.
		Controls.Add(Tabs);
		Controls.Add(status);
		// The order of these calls gives the tab indexes the command-line argument selects, 0 for
		// the picture editor up to 6 for correction.
		Tab("图片编辑", EditTab());
		Tab("填涂块", OmrTab());
		Tab("缩略图", ThumbTab());
		Tab("客观题", ObjectiveTab());
		Tab("答题卡列表", ListTab());
		Tab("Excel导入", ExcelTab());
		Tab("识别纠错", CorrectionTab());
	}

	// The newest first, with the two before it.
	void Say(string text) => status.Text = string.Join("  ‖  ", new[] { DateTime.Now.ToString("HH:mm:ss ") + text }.Concat(status.Text.Split('‖').Select(t => t.Trim()).Where(t => t.Length > 0).Take(2)));

	void Tab(string text, params Control[] controls)
	{
		var page = new TabPage(text);
		// As in the window, controls later in the array dock first, so each tab lists its Fill
		// control first and its top bar last.
		page.Controls.AddRange(controls);
		Tabs.TabPages.Add(page);
	}

	/// <summary>
	/// A 36-pixel strip across the top that lays out its controls left to right.
	/// </summary>
	static FlowLayoutPanel Bar(params Control[] controls)
	{
		var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 36 };
		bar.Controls.AddRange(controls);
		return bar;
	}

	static Button Button(string text, Action click)
	{
		var b = new Button { Text = text, AutoSize = true };
		b.Click += (s, e) => click();
		return b;
	}

	/// <summary>
	/// Opens the scan of a sheet under the sheet's local picture path plus "_", the page index and
	/// ".jpg", the name Sample.Draw writes and the page menu renames, e.g. "…_1.jpg" for the second
	/// page, with the paper's scan pixel depth and resolution.
	/// </summary>
	MatSelf Scan(ReadData rd) => new MatSelf(ReadFunc.GetLocalPicturePath(DataHelper, rd) + "_" + rd.PageIndex + ".jpg", paper.ScanPara.PixelDepthScan, paper.ScanPara.ScanSolution);

	Control[] EditTab()
	{
		var pic = new MarkPictureBoxEdit { Dock = DockStyle.Fill, Paper = paper };
		// The first item of the full list, not of the filtered rows; an empty list throws here.
		var rd = sheets[0];
		pic.LoadImage(rd, 0, rd.PageIndex, true);
		// A null result from Apply is taken as nothing having been applied.
		return new Control[] { pic, Bar(
			Button("粘贴 (Ctrl+V)", pic.PastImage),
			Button("删除选中的粘贴", pic.RemoveCurrentImage),
			Button("应用到图片", () => Say(pic.Apply() == null ? "没有可应用的粘贴" : "已把粘贴的图片写入页面图像"))) };
	}

	Control[] OmrTab()
	{
		var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown };
		// Both exam numbers have two pages in Sample, so four sheets pass: page 0 brings seven
		// answer blocks (exam number, absence row, five single-choice rows) and page 1 four
		// (barcode, three multi-choice rows).
		foreach (var rd in sheets.Where(r => r.ExamNumber == "240102" || r.ExamNumber == "240201"))
		{
			// The scan is disposed at the end of each pass, after all of its blocks have been
			// handed to MatSelf.
			using var scan = Scan(rd);
			foreach (var ud in rd.AnswersObj.Values)
				panel.Controls.Add(new ControlOmrImageShow { Title = $"{rd.ExamNumber} {paper.GetOmrTitle(ud.BlockCode)}", Image = new MatSelf(scan, paper.AreasObject[ud.BlockCode].Rect) });
		}
		return new Control[] { panel };
	}

	Control[] ThumbTab()
	{
		var thumbs = new FlowLayoutPanelSelf { Dock = DockStyle.Left };
		// Shared by the closure; it moves on by two per call and wraps with the modulo, so with
		// sixteen sheets the ninth call shows sheets 1 and 2 again.
		int next = 0;
		void Add()
		{
			// With a single sheet both thumbnails are the same scan; with none the modulo divides
			// by zero.
			thumbs.AddPic(new[] { Scan(sheets[next % sheets.Count]), Scan(sheets[(next + 1) % sheets.Count]) });
			// Shown 1-based: with next at 4 it reports sheets 5 and 6.
			Say($"已加入第 {next % sheets.Count + 1}、{(next + 1) % sheets.Count + 1} 张扫描");
			next += 2;
		}
		thumbs.ChangeSize(paper, 2, 1260, 720);
		// The first pair goes in at once so the tab does not open empty.
		Add();
		return new Control[] { thumbs, Bar(Button("再扫两张", Add), Button("清除", thumbs.Clear)) };
	}

	Control[] ObjectiveTab()
	{
		// One row per single- or multi-choice OMR block; a block whose MaxOptionCount is 1 counts
		// as single choice and scores 2, any other 3, and the option text becomes a comma list,
		// "ABCD" giving "A,B,C,D".
		var list = new BindingList<Objective>(paper.AreasObject.Values.OfType<AreaOmrOptions>()
			.Where(r => r.AreaOmr.RectValueType == RectValueType.SingleSelect || r.AreaOmr.RectValueType == RectValueType.MultiSelect)
			.Select(r => new Objective
			{
				TestPaperId = Sample.TestPaperId, PaperSubjectId = 1, ObjectiveNo = paper.GetOmrTitle(r.BlockCode), MaxOptionCount = r.MaxOptionCount,
				ObjectiveOption = string.Join(",", r.AreaOmr.OptionString.ToCharArray()), Score = r.MaxOptionCount == 1 ? 2 : 3,
			}).ToList());
		var grid = new DataGrid { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false };
		var answer = new ObjectiveAnswerColumn { HeaderText = "答案", DataPropertyName = "AnswerString" };
		var subject = new PaperSubjectColumn { HeaderText = "科目", DataPropertyName = "PaperSubjectId" };
		grid.Columns.AddRange(new DataGridViewTextBoxColumn { HeaderText = "题号", DataPropertyName = "ObjectiveNo", ReadOnly = true },
			new ObjectiveTypeColumn { HeaderText = "题型", DataPropertyName = "MaxOptionCount" }, answer,
			new ObjectiveScoreColumn { HeaderText = "分数", DataPropertyName = "Score" },
			new ObjectivePartScoreColumn { HeaderText = "部分分", DataPropertyName = "PartScore" }, subject);
		// Bound after the columns are set up; with AutoGenerateColumns off only these six columns
		// appear.
		grid.DataSource = list;
		// Headers never sort here, so grid row i stays list item i, which the click handler below
		// relies on.
		foreach (DataGridViewColumn c in grid.Columns) c.SortMode = DataGridViewColumnSortMode.NotSortable;
		answer.autoWidth(list);
		// Subject 1, set on every row above, is one of the two subjects Sample stores for this
		// test paper.
		subject.InitSubject(Sample.TestPaperId);
		grid.CellMouseClick += (s, e) =>
		{
			// Header clicks come with RowIndex -1.
			if (e.RowIndex < 0) return;
			var o = list[e.RowIndex];
			// Shows what the editing columns wrote back into the Objective, the answer both as
			// text and as ObjectiveAnswer.
			Say($"第{o.ObjectiveNo}题：{(o.MaxOptionCount == 1 ? "单选" : "多选")} 答案 {o.AnswerString} ({o.ObjectiveAnswer}) 分数 {o.Score} 部分分 {o.PartScore} 计分 {o.ScoreType} 科目 {o.PaperSubjectId}");
		};
		return new Control[] { grid };
	}

	// Error titles of a sheet, the messages, and "answered ones / objective rows" for the progress column.
	static string Errors(ReadData rd) => string.Join(",", ReadErrorType.Strings.Where(e => e.Key > 0 && (rd.ReadState & e.Key) != 0).Select(e => e.Value));
	/// <summary>
	/// The sheet's message texts joined with a full-width semicolon.
	/// </summary>
	static string Messages(ReadData rd) => string.Join("；", rd.ReadMessage.MessageDic.Values);
	/// <summary>
	/// "answered/total" over the single- and multi-choice answers, a block counting as answered
	/// when its first value is not 0: page 0 marked "ABCDA" gives "5/5", the absent sheet "缺" gives
	/// "0/5".
	/// </summary>
	static string Progress(ReadData rd)
	{
		var objectives = rd.AnswersObj.Values.Where(u => u.blockValueType == RectValueType.SingleSelect || u.blockValueType == RectValueType.MultiSelect).ToList();
		return objectives.Count(u => u.BlockValue[0] != 0) + "/" + objectives.Count;
	}

	// A grid over the filtered sheets whose unbound columns take their values from the sheet.
	DataGrid SheetGrid(Func<ReadData, string, object> value, params DataGridViewColumn[] columns)
	{
		// VirtualMode makes the grid raise CellValueNeeded for cells without a data property,
		// which the value function fills.
		var grid = new DataGrid { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, VirtualMode = true, RowHeadersWidth = 24 };
		grid.Columns.AddRange(columns);
		// Bound to the filtered Rows, so header filters change which sheets are listed.
		grid.DataSource = sheets.Rows;
		// Mono sorts bound rows on a header click (the list cannot sort).
		foreach (DataGridViewColumn c in grid.Columns) c.SortMode = DataGridViewColumnSortMode.NotSortable;
		grid.CellValueNeeded += (s, e) =>
		{
			// The value function gets the sheet and the column's Name, which is how it tells the
			// unbound columns apart; a request for a row Rows no longer has leaves the cell empty.
			if (e.RowIndex < sheets.Rows.Count) e.Value = value(sheets.Rows[e.RowIndex], grid.Columns[e.ColumnIndex].Name);
		};
		return grid;
	}

	Control[] ListTab()
	{
		var pageIndex = new CustomPageIndexColumn { HeaderText = "页码", DataPropertyName = "PageIndex", Width = 70 };
		var pages = new CustomPagesColumn { HeaderText = "张", DataPropertyName = "PageIndex", Width = 40 };
		// Columns are picked by Name; the link shows text only for sheets with an error state, and
		// the progress column matches no case and falls to Progress.
		var grid = SheetGrid((rd, name) => name switch
			{
				"msg" => Errors(rd),
				"warn" => Messages(rd),
				"link" => rd.ReadState != 0 ? "查看" : "",
				_ => Progress(rd),
			},
			new DataGridViewTextBoxColumn { HeaderText = "考号", DataPropertyName = "ExamNumber" },
			new DataGridViewTitleColumn { HeaderText = "学校", DataPropertyName = "SchoolId", TableName = "bc_school" },
			pageIndex, pages,
			new CustomMessageTextBoxColumn { Name = "msg", HeaderText = "识别错误", Width = 160 },
			new CustomWarnColumn { Name = "warn", HeaderText = "提示", Width = 260 },
			new CustomWarnLinkColumn { Name = "link", HeaderText = "详情", Width = 60 },
			new CustomProgressBarColumn { Name = "progress", HeaderText = "客观题已答", ProgressTextType = 2, Width = 140 });
		// The page information is set once the grid has its window handle, with the paper's page
		// count, two for this sample.
		grid.HandleCreated += (s, e) =>
		{
			pageIndex.SetPageInfo(paper.PaperSheet.Count, paper);
			pages.SetPageInfo(paper.PaperSheet.Count, paper.PerReadCount);
		};
		// Moving a sheet to another page: the scan is renamed first, from the name built with the
		// old PageIndex, then the index changes and the sheet is checked and saved; page 1 to 0
		// renames "…_1.jpg" to "…_0.jpg", and if the move throws, for instance because the target
		// exists, the sheet stays unchanged.
		pageIndex.PageMenuClick += (s, rd, index) =>
		{
			string scan = ReadFunc.GetLocalPicturePath(DataHelper, rd) + "_";
			System.IO.File.Move(scan + rd.PageIndex + ".jpg", scan + index + ".jpg");
			rd.PageIndex = index;
			rd.CheckErrorObject(paper);
			DBHelper.SaveReadData(null, sheets, rd);
			// The computed columns are only read on paint, so the grid is repainted to show the
			// new state.
			grid.Invalidate();
			Say($"PageMenuClick：{rd.ExamNumber} 设为第 {index + 1} 张并保存");
		};
		// Only a click on a data row of the link column shows the sheet's errors and messages.
		grid.CellContentClick += (s, e) =>
		{
			if (e.RowIndex >= 0 && grid.Columns[e.ColumnIndex].Name == "link")
				this.MsgBox(Errors(sheets.Rows[e.RowIndex]) + "\n" + Messages(sheets.Rows[e.RowIndex]));
		};
		return new Control[] { grid };
	}

	// The imported rows, each with its elective subjects (PaperPreSubjectColumn works on a list of TestPaperRosterImport).
	Control[] ExcelTab()
	{
		var grid = new DataGrid { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, VirtualMode = true };
		System.Data.DataTable table = null;
		// Imported columns have no data property and are answered from the table by the same
		// index, since they are added first and in table order; the subject column is bound
		// instead.
		grid.CellValueNeeded += (s, e) =>
		{
			if (grid.Columns[e.ColumnIndex].DataPropertyName.Length == 0) e.Value = table.Rows[e.RowIndex][e.ColumnIndex];
		};
		return new Control[] { grid, Bar(Button("从Excel导入名单…", () =>
		{
			var ret = FormExcelSelect.SelectDatas("*考号", "*姓名", "学校");
			// An error with an empty message is the cancelled dialog and only shows in the status
			// line; any other error is also shown to the user.
			if (ret.isError())
			{
				if (ret.Message.Length > 0) this.ShowError(ret);
				Say("SelectDatas：" + (ret.Message.Length == 0 ? "已取消" : ret.Message));
				return;
			}
			table = ret.Data;
			// The old list is unbound before its columns are cleared; then the table's columns are
			// rebuilt read-only.
			grid.DataSource = null;
			grid.Columns.Clear();
			foreach (System.Data.DataColumn c in table.Columns) grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = c.ColumnName, ReadOnly = true });
			grid.Columns.Add(new PaperPreSubjectColumn { HeaderText = "选考科目", DataPropertyName = "PreSubject" });
			// One new TestPaperRosterImport per table row, so the bound list has exactly as many
			// rows as the table and subject picks land in these objects.
			grid.DataSource = table.Rows.Cast<System.Data.DataRow>().Select(r => new TestPaperRosterImport()).ToList();
			Say($"SelectDatas：读入 {table.Rows.Count} 行");
			this.MsgBox("读入 {0} 行", table.Rows.Count.ToString());
		})) };
	}

	Control[] CorrectionTab()
	{
		var pic = new MarkPictureBoxMulti { Dock = DockStyle.Right, Width = 560, Paper = paper };
		// Across the tab above the grid and the picture, the views get their designed width; at least three tool-strip rows high.
		var correction = new CorrectionControl { Dock = DockStyle.Top, MinimumSize = new Size(0, 84), Height = 84 };
		// The user-code areas of each part and every OMR block that is not an exam number, ordered
		// by page and then block code.
		var codes = paper.AreasObject.Values.Where(a => a.Part.AreasUserCode?.Contains(a) == true || a is AreaOmrOptions o && o.AreaOmr.RectValueType != RectValueType.Exam_number)
			.OrderBy(a => a.Part.PartIndex).ThenBy(a => a.BlockCode).ToList();
		// "sel" has to stay column 0, the column the click handler toggles.
		var columns = new List<DataGridViewColumn>
		{
			new DataGridViewCheckBoxColumn { Name = "sel", HeaderText = "选", Width = 30, ReadOnly = true },
			new DataGridViewTextBoxColumn { HeaderText = "考号", DataPropertyName = "ExamNumber", ReadOnly = true },
			new CustomMessageTextBoxColumn { Name = "msg", HeaderText = "识别错误", Width = 120 },
		};
		// Each block column is named by its block code, which the value function parses back.
		foreach (var a in codes)
			columns.Add(new DataGridViewTextBoxColumn { HeaderCell = new DataGridViewAutoFilterColumnHeaderCell(), Name = a.BlockCode.ToString(),
				DataPropertyName = a.BlockCode.ToString(), HeaderText = paper.GetOmrTitle(a.BlockCode), ReadOnly = true, Width = 70 });
		// "sel" gives the tick as a bool, "msg" the error titles, and any other name is a block
		// code whose UploadData, or null when the sheet lacks it, becomes the cell value.
		var grid = SheetGrid((rd, name) => name == "sel" ? rd.Selected == 1 : name == "msg" ? Errors(rd) : rd.AnswersObj.TryGetValue(short.Parse(name), out var ud) ? ud : null, columns.ToArray());
		// Cells holding UploadData show its text, salmon-coloured when the block has a read error.
		grid.CellFormatting += (s, e) =>
		{
			if (e.Value is not UploadData ud) return;
			e.Value = ud.BlockString;
			if (ud.readErrorNumber != 0) e.CellStyle.BackColor = Color.LightSalmon;
			e.FormattingApplied = true;
		};
		// The area outlined on the scan, set by Click and read by the Paint handler.
		AreaRead shown = null;
		pic.Paint += (s, e) =>
		{
			if (shown != null) e.Graphics.DrawRectangle(new Pen(Color.Red, 3), shown.Rect);
		};
		// Opens the clicked sheet and cell in the picture and the correction view; also used for
		// the view's own clicks and at startup.
		void Click(object s, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0) return;
			var row = grid.Rows[e.RowIndex];
			var rd = (ReadData)row.DataBoundItem;
			// Also the sheet autoSchool takes when no row is ticked.
			sheets.SelectedItem = rd;
			// A non-null result is a load error and goes to the status line instead of the
			// summary.
			string err = pic.LoadImage(rd, e.RowIndex, rd.PageIndex, false);
			// A click on the row header (column -1) passes no cell.
			var cell = e.ColumnIndex < 0 ? null : row.Cells[e.ColumnIndex];
			// The exam number / barcode cell without an error of its own stands for the sheet: its sheet error (exam number, school, ...) opens.
			if (cell?.Value is UploadData u && u.readErrorNumber == 0 && paper.AreasObject[u.BlockCode].Part.AreasUserCode?.Contains(paper.AreasObject[u.BlockCode]) == true) cell = null;
			var ud = correction.SetCurrentData(row, cell);
			// The outline follows the block SetCurrentData picked; none when it returned null or
			// the code is not an area of the paper.
			shown = ud != null && paper.AreasObject.TryGetValue(ud.BlockCode, out var a) ? a : null;
			pic.Invalidate();
			Say(err ?? $"SetCurrentData：{rd.ExamNumber} 第{rd.PageIndex + 1}页 " + (ud != null ? paper.GetOmrTitle(ud.BlockCode) + " = " + ud.BlockString
				: correction.CurrentCorrect != null ? "整张答题卡：" + Errors(rd) : "没有要纠正的错误"));
		}
		grid.CellClick += (s, e) =>
		{
			// The tick is set here, not by editing the cell: Mono's grid fails to reset its rows after a check box cell was edited.
			if (e.RowIndex >= 0 && e.ColumnIndex == 0)
			{
				// XOR flips the tick between 0 and 1.
				sheets.Rows[e.RowIndex].Selected ^= 1;
				// The tick comes from CellValueNeeded, so only that cell is repainted.
				grid.InvalidateCell(0, e.RowIndex);
			}
			Click(s, e);
		};
		correction.CellClick += Click;
		// On first showing, the exam number cell of the first row is opened as if clicked; this
		// needs at least one row.
		Shown += (s, e) => Click(grid, new DataGridViewCellEventArgs(1, 0));
		correction.tsbReadCurPos.Click += (s, e) => Say("手动识别：重新识别当前答题卡（示例没有扫描仪）");
		correction.SaveFinish += (s, rd) => Say($"SaveFinish：{rd.ExamNumber} 已保存");
		// The library gets the change hook, the grid, the sheets, the picture box and callbacks
		// for starting a read, a finished batch, setting schools by exam number and
		// correctSubmits; of these lambdas only autoSchool writes data.
		correction.Init(ReadDataChange, grid, sheets, 3, pic, false,
			() => Say("startRead：开始识别（示例没有扫描仪）"),
			() => { grid.Invalidate(); Say("batchFinish：批量处理完成"); },
			tran =>
			{
				// Ticked rows, or the current sheet when none is ticked; && binds tighter than ||.
				foreach (var rd in sheets.Rows.Where(r => r.Selected == 1 || sheets.SelectedCount() == 0 && r == sheets.SelectedItem))
				{
					long school = ExamNumberHelper.getSchoolIdByExamNumer(rd.TestPaperId, rd.ExamNumber);
					// A school of 0 means no match, and the sheet keeps its school and errors; it
					// is still saved.
					if (school != 0)
					{
						rd.SchoolId = school;
						rd.ReadMessage.Remove(ReadErrorType.学校错误 | ReadErrorType.未匹配学生);
					}
					DBHelper.SaveReadData(tran, sheets, rd);
				}
				Say("autoSchool：已按考号设置学校");
			},
			new List<TestPaper> { Projects.getPaperBySheetBlockId(Sample.SheetBlockId).Data.testPaper },
			n => Say($"correctSubmits({n})"));
		correction.SetPaper(Sample.TestPaperId, paper);
		correction.show();
		var type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
		// Index 0 leaves the error type automatic.
		type.Items.Add("（自动）");
		type.Items.AddRange(ReadErrorType.Strings.Where(e => e.Key > 0).Select(e => e.Value).ToArray());
		type.SelectedIndex = 0;
		// "（自动）" matches no error title, so FirstOrDefault yields the default pair and the type
		// becomes 0.
		type.SelectedIndexChanged += (s, e) => correction.CurrentErrorType = ReadErrorType.Strings.FirstOrDefault(x => x.Value == (string)type.SelectedItem).Key;
		// Docking order as in Tab: the bar first, the correction view below it, the picture and
		// splitter on the right, and the grid filling the rest.
		return new Control[] { grid, new Splitter { Dock = DockStyle.Right }, pic, correction, Bar(new Label { Text = "纠错类型", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, type) };
	}

	// The caller's hook for a changed sheet: save it through DBHelper (inside the caller's transaction when there is one).
	string ReadDataChange(Transaction tran, ReadData rd, int handler)
	{
		// Returns null on success and the exception message on failure, so errors reach the
		// library as text.
		try
		{
			// A deleted sheet is not saved; only the status line reports it.
			if (handler != EntityHandler.HandlerDelete) DBHelper.SaveReadData(tran, sheets, rd);
			Say($"ReadDataChange({(handler == EntityHandler.HandlerDelete ? "删除" : handler == EntityHandler.HandlerRefresh ? "刷新" : handler.ToString())})：{rd.ExamNumber} 第{rd.PageIndex + 1}页 {Errors(rd)}");
			return null;
		}
		catch (Exception e)
		{
			return e.Message;
		}
	}
}
