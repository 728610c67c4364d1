using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MarkBase.Entity;
using MarkEntity.EntityClient;
using MarkEntity.Enums;
using MarkEntity.Filters;
using MarkEntity.Read;
using MarkFormsControl.Example;
using MarkFormsControl.Grid;
using MarkService;
using Xunit;

namespace Tests.MarkFormsControl
{
	// A grid on a shown form; the cells' mouse handlers are reached through the grid's own On* methods.
	sealed class GridHost : DataGridView
	{
		readonly Form form = new Form { Width = 900, Height = 300 };
		public GridHost(object source, params DataGridViewColumn[] columns)
		{
			Dock = DockStyle.Fill;
			AutoGenerateColumns = false;
			Columns.AddRange(columns);
			form.Controls.Add(this);
			DataSource = source;
			form.Show();
			Application.DoEvents();
		}
		static DataGridViewCellMouseEventArgs Args(int c, int r, int x, int y) => new DataGridViewCellMouseEventArgs(c, r, x, y, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		public void MouseClickCell(int c, int r, int x, int y = 3) => OnCellMouseClick(Args(c, r, x, y));
		public void MouseUpCell(int c, int r) => OnCellMouseUp(Args(c, r, 3, 3));
		public void ClickAt(Point p)
		{
			var e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
			OnMouseDown(e);
			OnMouseUp(e);
			OnMouseClick(e);
		}
		public void ClickCell(int c, int r) => OnCellClick(new DataGridViewCellEventArgs(c, r));
		// Paints the grid into a bitmap (the cells measure their buttons while painting).
		public Bitmap Snap()
		{
			ClearSelection();
			var b = new Bitmap(Width, Height);
			DrawToBitmap(b, new Rectangle(0, 0, Width, Height));
			return b;
		}
		public Color Pixel(Bitmap b, int c, int r, double fx)
		{
			var rect = GetCellDisplayRectangle(c, r, false);
			return b.GetPixel(rect.X + (int)(rect.Width * fx), rect.Y + rect.Height / 2);
		}
		// Presses the button of the message box that the action opens.
		public static void Answer(string button, Action act)
		{
			using var t = new Timer { Interval = 100 };
			t.Tick += (s, e) =>
			{
				foreach (var b in Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>()).Where(b => b.Text == button).ToList())
				{
					t.Stop();
					b.PerformClick();
				}
			};
			t.Start();
			act();
		}
		protected override void Dispose(bool disposing)
		{
			var f = form.IsDisposed || form.Disposing ? null : form;
			base.Dispose(disposing);
			f?.Dispose();
		}
	}

	[Collection("MarkData")]
	public class GridTests
	{
		static List<Objective> Objectives() => new List<Objective>
		{
			new Objective { ObjectiveNo = "1", ObjectiveOption = "A,B,C,D", MaxOptionCount = 1, Score = 2 },
			new Objective { ObjectiveNo = "2", ObjectiveOption = "A,B,C,D,E", MaxOptionCount = 0, Score = 4 },
		};

		// Job 1: a click on an option button of a single-choice row sets that option alone, again clears it.
		[Fact]
		public void AnswerButtonsSetTheSingleChoiceAnswer()
		{
			var list = Objectives();
			var col = new ObjectiveAnswerColumn { DataPropertyName = "AnswerString" };
			using var g = new GridHost(list, col);
			int step = g.GetCellDisplayRectangle(0, 0, true).Height + 1;
			g.MouseClickCell(0, 0, step + 2);
			Assert.Equal((2, "B"), (list[0].ObjectiveAnswer, list[0].AnswerString));
			g.MouseClickCell(0, 0, 2 * step + 2);
			Assert.Equal((4, "C"), (list[0].ObjectiveAnswer, list[0].AnswerString));
			Assert.Equal("C", g[0, 0].Value);
			g.MouseClickCell(0, 0, 2 * step + 2);
			Assert.Equal((0, ""), (list[0].ObjectiveAnswer, list[0].AnswerString));
		}

		// Multiple choice toggles each option's bit; a click past the buttons or on a read-only grid changes nothing.
		[Fact]
		public void AnswerButtonsToggleMultipleChoiceBits()
		{
			var list = Objectives();
			var col = new ObjectiveAnswerColumn { DataPropertyName = "AnswerString" };
			using var g = new GridHost(list, col);
			g.Columns[0].Width = 300;
			int step = g.GetCellDisplayRectangle(0, 1, true).Height + 1;
			g.MouseClickCell(0, 1, 2);
			g.MouseClickCell(0, 1, 4 * step + 2);
			Assert.Equal((17, "AE"), (list[1].ObjectiveAnswer, list[1].AnswerString));
			g.MouseClickCell(0, 1, 2);
			g.MouseClickCell(0, 1, 6 * step + 2);
			Assert.Equal((16, "E"), (list[1].ObjectiveAnswer, list[1].AnswerString));
			g.ReadOnly = true;
			g.MouseClickCell(0, 1, step + 2);
			Assert.Equal(16, list[1].ObjectiveAnswer);
		}

		// autoWidth fits the row with the most options, one square button and a 1px gap each; an empty list keeps the width.
		[Fact]
		public void AutoWidthFitsTheMostOptions()
		{
			var col = new ObjectiveAnswerColumn { Width = 33 };
			using var g = new GridHost(null, col);
			col.autoWidth(new List<Objective>());
			Assert.Equal(33, col.Width);
			col.autoWidth(Objectives());
			Assert.Equal(5 * (g.RowTemplate.Height + 1), col.Width);
		}

		// Job 1: the type button switches single/multiple choice only after OK.
		[Fact]
		public void TypeButtonSwitchesAfterConfirmation()
		{
			var list = Objectives();
			using var g = new GridHost(list, new ObjectiveTypeColumn { DataPropertyName = "MaxOptionCount" });
			GridHost.Answer("Cancel", () => g.ClickCell(0, 0));
			Assert.Equal(1, list[0].MaxOptionCount);
			GridHost.Answer("OK", () => g.ClickCell(0, 0));
			GridHost.Answer("OK", () => g.ClickCell(0, 1));
			Assert.Equal((0, 1), (list[0].MaxOptionCount, list[1].MaxOptionCount));
		}

		// Job 1: a part score on a multiple-choice row sets ScoreType 2, zero sets 1; single-choice rows keep theirs.
		[Fact]
		public void PartScoreWritesScoreType()
		{
			var list = Objectives();
			using var g = new GridHost(list, new ObjectivePartScoreColumn { DataPropertyName = "PartScore" });
			g[0, 1].Value = 1.5m;
			Assert.Equal((2, 1.5m), (list[1].ScoreType, list[1].PartScore));
			g[0, 1].Value = 0m;
			Assert.Equal((1, 0m), (list[1].ScoreType, list[1].PartScore));
			list[0].ScoreType = 5;
			g[0, 0].Value = 2m;
			Assert.Equal(5, list[0].ScoreType);
		}

		// Job 1: the score column shows the score; painted multiple-choice rows become read-only, single-choice rows
		// editable, and painting again flips no cell's read-only state (each flip would paint the cell again).
		[Fact]
		public void ScoreColumnShowsTheScore()
		{
			var list = Objectives();
			using var g = new GridHost(list, new ObjectiveScoreColumn { DataPropertyName = "Score" });
			g.Snap();
			Assert.Equal((2m, 4m), (g[0, 0].Value, g[0, 1].Value));
			Assert.Equal((false, true), (g[0, 0].ReadOnly, g[0, 1].ReadOnly));
			var readOnly = new[] { false, true };
			int flips = 0;
			g.CellStateChanged += (s, e) =>
			{
				flips += e.Cell.ReadOnly != readOnly[e.Cell.RowIndex] ? 1 : 0;
				readOnly[e.Cell.RowIndex] = e.Cell.ReadOnly;
			};
			g.Snap();
			Assert.Equal(0, flips);
		}

		// Job 3: the six subject buttons toggle the row's subjects.
		[Fact]
		public void PreSubjectButtonsToggleSubjects()
		{
			var list = new List<TestPaperRosterImport> { new TestPaperRosterImport() };
			var col = new PaperPreSubjectColumn { DataPropertyName = "PreSubject" };
			using var g = new GridHost(list, col);
			g.Snap();
			int step = (int)(col.wordWidth + 1);
			g.MouseClickCell(0, 0, step + 2);
			Assert.Equal("化学", list[0].PreSubject);
			g.MouseClickCell(0, 0, 5 * step + 2);
			g.MouseClickCell(0, 0, 2);
			Assert.Equal("化学,地理,物理", g[0, 0].Value);
			g.MouseClickCell(0, 0, step + 2);
			Assert.Equal("地理,物理", list[0].PreSubject);
		}

		// Job 4: the progress bar fills its share for a fraction (type 1) and for "a/b" text (type 2, a of b).
		[Fact]
		public void ProgressBarFillsItsShare()
		{
			var frac = new CustomProgressBarColumn { ProgressTextType = 1, Width = 200 };
			var text = new CustomProgressBarColumn { ProgressTextType = 2, Width = 200, ProgressBarColor = Color.Blue };
			using var g = new GridHost(null, frac, text);
			g.Rows.Add(0.5, "1/4");
			g.Rows.Add(0, "0/3");
			var b = g.Snap();
			Assert.Equal(Color.Green.ToArgb(), g.Pixel(b, 0, 0, 0.1).ToArgb());
			Assert.NotEqual(Color.Green.ToArgb(), g.Pixel(b, 0, 0, 0.9).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), g.Pixel(b, 1, 0, 0.1).ToArgb());
			Assert.NotEqual(Color.Blue.ToArgb(), g.Pixel(b, 1, 0, 0.3).ToArgb());
			Assert.NotEqual(Color.Green.ToArgb(), g.Pixel(b, 0, 1, 0.1).ToArgb());
			Assert.NotEqual(Color.Blue.ToArgb(), g.Pixel(b, 1, 1, 0.1).ToArgb());
		}

		// Job 4: the pages column shows the sheet of a page index (only for several pages); warn cells with text are gold.
		[Fact]
		public void PagesAndWarnColumnsShowTheirCells()
		{
			var pages = new CustomPagesColumn();
			using var g = new GridHost(null, pages, new CustomWarnColumn { Width = 120 }, new CustomWarnLinkColumn { Width = 120 });
			pages.SetPageInfo(1, 2);
			Assert.False(pages.Visible);
			pages.SetPageInfo(3, 2);
			Assert.True(pages.Visible);
			g.Rows.Add(5, "考号重复", "查看");
			g.Rows.Add(0, "", "");
			Assert.Equal(("3", "1"), (g[0, 0].FormattedValue, g[0, 1].FormattedValue));
			var b = g.Snap();
			Assert.Equal(Color.Gold.ToArgb(), g.Pixel(b, 1, 0, 0.9).ToArgb());
			Assert.Equal(Color.Gold.ToArgb(), g.Pixel(b, 2, 0, 0.9).ToArgb());
			Assert.NotEqual(Color.Gold.ToArgb(), g.Pixel(b, 1, 1, 0.9).ToArgb());
			Assert.NotEqual(Color.Gold.ToArgb(), g.Pixel(b, 2, 1, 0.9).ToArgb());
		}
	}

	[Collection("MarkData")]
	public class GridDataTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "gridtests-" + Guid.NewGuid().ToString("N"));

		public GridDataTests()
		{
			Constants.DataHelper = new SqliteHelper("g", dir);
			Constants.DataHelper.ExecuteNonQuery(null, @"
insert into mk_test_paper values (1, '语文'), (2, '数学');
insert into mk_sheet_block values (11, 1, 'A卡', 1, 2, 8, 200);
insert into mk_paper_part values (11, 0, 0), (11, 1, 0), (11, 2, 0), (11, 3, 0), (11, 4, 0), (11, 5, 0);
insert into mk_paper_subject values (1, 1, '语文'), (2, 1, '作文'), (3, 2, '数学');
insert into bc_school values (1, '一中'), (2, '二中');");
		}

		public void Dispose()
		{
			Constants.DataHelper = new SqliteHelper("mark");
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}

		// Job 2: InitSubject loads the paper's subjects (column shown for more than one); a subject button sets the row's subject, again clears it.
		[Fact]
		public void SubjectButtonsSetThePaperSubject()
		{
			var list = new List<Objective> { new Objective { TestPaperId = 1, ObjectiveOption = "A,B" } };
			var col = new PaperSubjectColumn { DataPropertyName = "PaperSubjectId" };
			using var g = new GridHost(list, col);
			col.InitSubject(2);
			Assert.Equal((false, "数学"), (col.Visible, col.GetDefaultPaperSubject()?.PaperSubjectTitle));
			col.InitSubject(1);
			Assert.Equal((true, null), (col.Visible, col.GetDefaultPaperSubject()));
			g.Snap();
			int second = (int)(col.wordWidth * 2 + 1) + 2;
			g.MouseClickCell(0, 0, second);
			Assert.Equal(2L, list[0].PaperSubjectId);
			g.MouseClickCell(0, 0, second);
			Assert.Equal(0L, list[0].PaperSubjectId);
			var cell = (PaperSubjectColumnCell)g[0, 0];
			var e = new DataGridViewCellMouseEventArgs(0, 0, 2, 3, new MouseEventArgs(MouseButtons.Left, 1, 2, 3, 0));
			Assert.Equal((1L, "语文"), (cell.GetPaperSubjectId(e, 1).PaperSubjectId, cell.GetPaperSubjectId(e, 1).PaperSubjectTitle));
		}

		// Job 5: the title column translates codes and ids.
		[Theory]
		[InlineData("YesNo", 1, "是")]
		[InlineData("YesNo", 0, "否")]
		[InlineData("Status", 1, "有效")]
		[InlineData("Status", 2, "无效")]
		[InlineData("ProjectType", 2, "堂堂清")]
		[InlineData("ProjectType", 3, "作业")]
		[InlineData("ProjectType", 8, "校内考试")]
		[InlineData("ProjectType", 1, "联考")]
		[InlineData("ArtsSciences", 1, "文科")]
		[InlineData("ArtsSciences", 2, "理科")]
		[InlineData("ArtsSciences", 0, "不分科")]
		[InlineData("Date", 0, "-")]
		[InlineData("Date", 1699963200, "2023-11-14")]
		[InlineData("bc_school", 2, "二中")]
		[InlineData(null, 7, 7)]
		public void TitleColumnTranslates(string table, int value, object shown)
		{
			using var g = new GridHost(null, new DataGridViewTitleColumn { TableName = table, Format = "yyyy-MM-dd" });
			g.Rows.Add((object)value);
			Assert.Equal(shown, g[0, 0].Value);
		}

		static ReadData Sheet(int page, int state, string answer, long block = 11)
		{
			var rd = new ReadData { TestPaperId = 1, SheetBlockId = block, PageIndex = page, ExamNumber = "2024000" + page };
			rd.ReadMessage.Add(state);
			rd.AnswersObj[1] = new UploadData(rd, 1) { BlockString = answer };
			return rd;
		}

		// The caller's list: all sheets and, in Rows, the ones its filters let through.
		static Sheets Caller() => new Sheets(new[] { Sheet(0, 0, "A"), Sheet(2, ReadErrorType.考号重复, "B"), Sheet(4, ReadErrorType.缺考 | ReadErrorType.考号不存在, ""), Sheet(2, 0, "A", 0) });

		// Job 6: the page column shows each record's sheet; its menu (without the record's own sheet) moves the record.
		[Fact]
		public void PageMenuMovesTheRecordToAnotherSheet()
		{
			var sheets = Caller();
			var col = new CustomPageIndexColumn();
			using var g = new GridHost(sheets.Rows, col);
			col.SetPageInfo(3, Constants.Projects.getPaperBySheetBlockId(11).Data.paper);
			Assert.Equal(new object[] { 1, 2, 3, null }, Enumerable.Range(0, 4).Select(r => g[0, r].Value));
			var moved = new List<(object, ReadData, byte)>();
			col.PageMenuClick += (s, rd, page) => moved.Add((s, rd, page));
			var items = col.ContextMenuStrip.Items.Cast<ToolStripItem>().ToList();
			Assert.Equal(new[] { "设为第 1 张", "设为第 2 张", "设为第 3 张" }, items.Select(i => i.Text));
			g.MouseUpCell(0, 1);
			Assert.Equal(new[] { true, false, true }, items.Select(i => i.Available));
			Assert.Same(g[0, 1], col.ContextMenuStrip.Tag);
			items[2].PerformClick();
			Assert.Equal((g[0, 1], sheets[1], (byte)4), moved.Single());
			Assert.Null(col.ContextMenuStrip.Tag);
			// Clicks on one cell alternate between opening the menu and only releasing it.
			g.MouseUpCell(0, 2);
			g.MouseUpCell(0, 2);
			Assert.Null(col.ContextMenuStrip.Tag);
		}

		static ListBox DropDown(GridHost g, int column)
		{
			var r = g.GetCellDisplayRectangle(column, -1, false);
			g.ClickAt(new Point(r.Right - 8, r.Y + r.Height / 2));
			return g.Controls.OfType<ListBox>().Single(l => l.Visible);
		}

		static void Choose(ListBox list, string text)
		{
			int i = Array.IndexOf(Texts(list), text);
			list.SelectedIndex = i;
			var p = list.GetItemRectangle(i).Location + new Size(2, 2);
			typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
		}

		// Enter as the message loop hands it over: asked for as input, not taken by the grid as its dialog key, then KeyDown.
		static void Enter(ListBox list, string text)
		{
			list.SelectedIndex = Array.IndexOf(Texts(list), text);
			var m = Message.Create(list.Handle, 0x100, (IntPtr)Keys.Enter, IntPtr.Zero);
			Assert.Equal(PreProcessControlState.MessageNeeded, list.PreProcessControlMessage(ref m));
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new KeyEventArgs(Keys.Enter) });
		}

		static string[] Texts(ListBox list) => list.Items.Cast<object>().Select(o => o.ToString()).ToArray();

		// Job 6: the header lists the error types, pages or answer texts of the shown records and filters on a choice.
		[Fact]
		public void HeaderFilterListsChoicesAndFilters()
		{
			var sheets = Caller();
			var msg = new CustomMessageTextBoxColumn { DataPropertyName = "ExamNumber" };
			var page = new CustomPageIndexColumn();
			var answer = new DataGridViewTextBoxColumn { DataPropertyName = "1", HeaderCell = new DataGridViewAutoFilterColumnHeaderCell(), Width = 120 };
			using var g = new GridHost(sheets.Rows, msg, page, answer);
			page.SetPageInfo(3, Constants.Projects.getPaperBySheetBlockId(11).Data.paper);
			var list = DropDown(g, 0);
			Assert.Equal(new[] { "所有", "所有正确", "所有错误", "缺考", "考号重复", "考号不存在" }, Texts(list));
			Choose(list, "考号重复");
			Assert.False(list.Visible);
			Assert.Equal(new[] { sheets[1] }, sheets.Rows);
			// ResetFilter keeps the header's choice while the list holds its filter, and drops it when the caller removed it.
			var header = (DataGridViewAutoFilterColumnHeaderCellSelf)msg.HeaderCell;
			header.ResetFilter();
			Assert.Equal("考号重复", DropDown(g, 0).SelectedItem.ToString());
			g.Focus();
			Assert.Equal(new[] { "所有", "B" }, Texts(DropDown(g, 2)));
			g.Focus();
			sheets.RemoveFilterByType(FilterTypes.RecordCountFilter, "0");
			sheets.FilterChange();
			header.ResetFilter();
			Assert.Equal("所有", DropDown(g, 0).SelectedItem.ToString());
			g.Focus();
			Assert.Equal(new[] { "所有", "1", "2", "3" }, Texts(DropDown(g, 1)));
			g.Focus();
			list = DropDown(g, 2);
			Assert.Equal(new[] { "所有", "所有为空", "所有非空", "A", "B" }, Texts(list));
			Enter(list, "所有为空");
			Assert.False(list.Visible);
			Assert.Equal(new[] { sheets[2] }, sheets.Rows);
			Choose(DropDown(g, 2), "所有");
			Assert.Equal(4, sheets.Rows.Count);
		}
	}
}
