using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MarkEntity.EntityClient;
using MarkEntity.Enums;
using MarkEntity.Read;
using MarkFormsControl;
using MarkFormsControl.ErrorCorrection;
using MarkFormsControl.Example;
using MarkFunction;
using MarkService;
using Timer = System.Windows.Forms.Timer;

namespace Tests.MarkFormsControl
{
	// A form with a grid of the sheets read from a temporary data file into the example's Sheets (one column per
	// block code holding its UploadData) and the correction panel under it, wired as the client wires it. Message
	// boxes are answered with Answer and recorded in Messages; other dialogs go to Dialog.
	sealed class CorrectionBench : IDisposable
	{
		// Paper 1 (语文) on sheet block 10: exam number 1, single choice rows 3 and 4 (group 2), the absent mark 6,
		// the optional row 8 (at most two of ABCD), a barcode 9. Paper 2 (数学) on sheet block 20.
		const string Rows = @"
insert into mk_test_paper values (1, '语文'), (2, '数学');
insert into mk_sheet_block values (10, 1, '语文卡', 1, 1, 8, 150), (20, 2, '数学卡', 1, 1, 8, 150);
insert into mk_paper_part values (10, 0, 0), (20, 0, 0);
insert into mk_paper_area (sheet_block_id, block_code, part_index, area_type, parent_code, x, y, width, height, value_type, option_string, max_option_count, is_user_code, title) values
 (10, 1, 0, 'omr', null, 300, 10, 100, 60, 6, '0123456789', 0, 1, '考号'),
 (10, 2, 0, 'omr', null, 10, 10, 200, 60, 0, 'ABCD', 0, 0, '单选'),
 (10, 3, 0, 'option', 2, 10, 10, 200, 30, 0, '', 1, 0, '1'),
 (10, 4, 0, 'option', 2, 10, 40, 200, 30, 0, '', 1, 0, '2'),
 (10, 5, 0, 'omr', null, 500, 10, 20, 20, 2, '缺', 0, 0, null),
 (10, 6, 0, 'option', 5, 500, 10, 20, 20, 0, '', 1, 0, '缺考'),
 (10, 7, 0, 'omr', null, 10, 100, 200, 30, 1, 'ABCD', 0, 0, null),
 (10, 8, 0, 'option', 7, 10, 100, 200, 30, 0, '', 2, 0, '选做'),
 (10, 9, 0, 'barcode', null, 20, 200, 300, 80, 0, '', 0, 0, '条码');
insert into bc_school values (1, '一中');
insert into mk_test_paper_roster (test_paper_id, exam_number, student_id, student_title, school_id, exam_room, seat_number, spellcode) values
 (1, '2024001', 101, '张三', 1, '01', '1', 'zs'), (1, '2024002', 102, '李四', 1, '01', '2', 'ls'), (1, '2024003', 103, '王五', 1, '02', '3', 'ww'),
 (1, '2024004', 104, '赵六', 1, '02', '4', 'zl'), (1, '2024005', 105, '钱七', 1, '03', '5', 'qq'), (1, '2024006', 106, '孙八', 1, '03', '6', 'sb');";

		/// <summary>
		/// Block codes that get a grid column; the group rows 2, 5 and 7 only own the option rows
		/// and get none.
		/// </summary>
		public static readonly short[] Codes = { 1, 3, 4, 6, 8, 9 };
		/// <summary>
		/// A fresh folder per bench keeps each test's data file and pictures apart; Dispose deletes
		/// it.
		/// </summary>
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "corrtests-" + Guid.NewGuid().ToString("N"));
		public readonly SqliteHelper Db;
		public readonly Form Form = new Form { Size = new Size(1200, 700) };
		public readonly DataGridView Grid = new DataGridView { Dock = DockStyle.Top, Height = 250, AutoGenerateColumns = false, AllowUserToAddRows = false, VirtualMode = true };
		public readonly CorrectionControl Cc = new CorrectionControl { Dock = DockStyle.Fill };
		public readonly MarkPictureBoxMulti Pic = new MarkPictureBoxMulti { Dock = DockStyle.Right, Width = 200 };
		public readonly Sheets Datas;
		public readonly List<string> Calls = new List<string>();
		public readonly List<string> Messages = new List<string>();
		public DialogResult Reply = DialogResult.OK;
		public Func<Form, bool> Dialog;
		readonly Timer timer = new Timer { Interval = 30 };

		// Sheets 0..5 (page 0): 2024001 right; no number (考号不存在); 2024003 with two marks on single choice 3;
		// 2024004 marked absent; 2024005 with three marks on the optional row; 2024006 with a wrong image size.
		public CorrectionBench(bool tabCheckModel = false)
		{
			// The global data helper is pointed at this file, so every service called by the
			// control reads and writes it.
			Db = Constants.DataHelper = new SqliteHelper("t", Dir);
			Db.ExecuteNonQuery(null, Rows);
			// A new ParaSys keeps a CorrectJump set by an earlier test from carrying over.
			MarkEntity.Constant.Global.ParaSys = new MarkEntity.Constant.ParaSys();
			var paper = Constants.Projects.getPaperBySheetBlockId(10).Data.paper;
			var tran = Db.Transaction;
			string[] numbers = { "2024001", "", "2024003", "2024004", "2024005", "2024006" };
			for (int i = 0; i < numbers.Length; i++)
			{
				var rd = new ReadData { TestPaperId = 1, SheetBlockId = 10, SchoolId = 1, ExamNumber = numbers[i] };
				// Sheet 1 reads 2024099 though its ExamNumber is empty, matching the 考号不存在 message
				// added below.
				Answer(rd, 1, RectValueType.Exam_number, 0, i == 1 ? "2024099" : numbers[i]).isIdentity = true;
				// Sheet 2 has value 3, A and B both marked (A=1, B=2), on a single-choice row.
				Answer(rd, 3, RectValueType.SingleSelect, i == 2 ? 3 : 1, i == 2 ? "AB" : "A");
				Answer(rd, 4, RectValueType.SingleSelect, 2, "B");
				Answer(rd, 6, RectValueType.Char, i == 3 ? 1 : 0, i == 3 ? "缺" : "");
				// Sheet 4 has value 7, A, B and C marked (1+2+4), one more than the row's limit of
				// two.
				Answer(rd, 8, RectValueType.MultiSelect, i == 4 ? 7 : 1, i == 4 ? "ABC" : "A");
				Answer(rd, 9, RectValueType.FillBlank, 0, "X" + i);
				if (i == 1) rd.ReadMessage.Add(ReadErrorType.考号不存在, "考号2024099不存在");
				if (i == 5) rd.ReadMessage.Add(ReadErrorType.图片尺寸错误);
				// Errors are checked before saving so the stored ReadState already carries them.
				rd.CheckErrorObject(paper);
				// All six sheets go in the one transaction, committed after the loop.
				DBHelper.SaveReadData(tran, null, rd);
				// A blank 600×400 picture is written at each sheet's local picture path, since the
				// views load it.
				using (var bmp = new Bitmap(600, 400))
				{
					using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White);
					string path = ReadFunc.GetLocalPicturePath(Db, rd) + "_0.jpg";
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					bmp.Save(path, ImageFormat.Jpeg);
				}
			}
			tran.Commit();

			// The rows are read back from the file so they carry the ids given on saving.
			Datas = new Sheets(DBHelper.GetReadDatas(1));
			Grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ExamNumber", DataPropertyName = "ExamNumber" });
			// ValueType object lets a cell hold the UploadData itself rather than text.
			foreach (var code in Codes) Grid.Columns.Add(new DataGridViewTextBoxColumn { Name = code.ToString(), ValueType = typeof(object) });
			Grid.CellValueNeeded += (s, e) =>
			{
				var rd = Grid.Rows[e.RowIndex].DataBoundItem as ReadData;
				// Column 0 is the exam number; every other column's name is parsed as its block
				// code.
				if (rd != null && e.ColumnIndex > 0 && rd.AnswersObj.TryGetValue(short.Parse(Grid.Columns[e.ColumnIndex].Name), out var u)) e.Value = u;
			};
			Grid.DataSource = Datas.Rows;
			Pic.Paper = paper;
			Form.Controls.Add(Cc);
			Form.Controls.Add(Pic);
			Form.Controls.Add(Grid);
			// The save handler writes only when given a transaction and records "change:" with its
			// first number and the exam number, so tests can check call order.
			Cc.Init((t, rd, h) =>
				{
					if (t != null) DBHelper.SaveReadData(t, Datas, rd);
					Calls.Add("change:" + h + ":" + rd.ExamNumber);
					return null;
				}, Grid, Datas, 1, Pic, tabCheckModel, () => Calls.Add("start"), () => Calls.Add("batch"), t => Calls.Add("school"),
				new List<TestPaper> { new TestPaper { TestPaperId = 1, TestPaperTitle = "语文" }, new TestPaper { TestPaperId = 2, TestPaperTitle = "数学" } },
				n => Calls.Add("submit:" + n));
			Cc.SetPaper(1, paper);
			Cc.CellClick += (s, e) => Cc.SetCurrentData(Grid.Rows[e.RowIndex], Grid[e.ColumnIndex, e.RowIndex]);
			Cc.tsbReadCurPos.Click += (s, e) => Calls.Add("read");
			// ShowDialog blocks the test, so a timer firing every 30 ms answers open dialogs
			// instead.
			timer.Tick += (s, e) =>
			{
				foreach (var f in Application.OpenForms.Cast<Form>().ToList())
				{
					if (f.GetType().Name == "MessageBoxForm")
					{
						// A form whose type is named MessageBoxForm has its text read from its
						// msgbox_text field and is closed with Reply.
						Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
						f.DialogResult = Reply;
					}
					else if (f != Form && f.Modal && Dialog != null && Dialog(f)) Dialog = null;
				}
			};
			timer.Start();
			// Showing the form and pumping messages first gives the controls their handles before
			// show is called.
			Form.Show();
			Application.DoEvents();
			Cc.show();
		}

		/// <summary>
		/// Replaces any answer already held for the code.
		/// </summary>
		public static UploadData Answer(ReadData rd, short code, RectValueType type, int value = 0, string text = "")
		{
			var u = new UploadData(rd, code) { blockValueType = type, BlockString = text };
			u.BlockValue[0] = value;
			return rd.AnswersObj[code] = u;
		}

		public ReadData Sheet(int row) => Datas.Rows[row];
		public UploadData Ud(int row, short code) => Sheet(row).AnswersObj[code];
		/// <summary>
		/// Reads the sheet again from the file by its page id, to check what was written rather
		/// than what is in memory.
		/// </summary>
		public ReadData Saved(int row) => DBHelper.GetReadDatas(1).First(r => r.UserSheetPagesId == Sheet(row).UserSheetPagesId);
		public CorrectionBase View => Cc.CurrentCorrect;
		public string ViewName => View?.GetType().Name;
		public string Error => View.Controls.Find("lblErrorType", false)[0].Text;
		public string Text(string name) => View.Controls.Find(name, true)[0].Text;

		// The user clicks a block cell (or, with code 0, the row) of the grid.
		public void Click(int row, short code)
		{
			// Code 0 stands for a click on the row: no cell is passed and the current cell is put
			// on column 0.
			var cell = code == 0 ? null : Grid[code.ToString(), row];
			Grid.CurrentCell = cell ?? Grid[0, row];
			Cc.SetCurrentData(Grid.Rows[row], cell);
		}

		public T Find<T>(Control parent, string text) where T : Control =>
			Controls(parent).OfType<T>().First(c => text == null || c.Text == text);

		/// <summary>
		/// Every control under c, depth first, each before its children.
		/// </summary>
		static IEnumerable<Control> Controls(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));

		public void Press(string text, Control parent = null) => Find<Button>(parent ?? View, text).PerformClick();

		// A key typed into box: the autocomplete list follows after its interval.
		public void Typed(Control box)
		{
			// OnKeyPress is protected, so it is raised by reflection; the box's text is set
			// beforehand and '4' only stands for a key.
			typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyPressEventArgs('4') });
			// Pumps messages for up to two seconds until the autocomplete list appears.
			for (var end = DateTime.Now.AddSeconds(2); DateTime.Now < end && !Cc.autoMenu.Visible;) Application.DoEvents();
		}

		// Ctrl (or not) and an arrow key on the panel.
		public void Key(Keys key)
		{
			var msg = new Message();
			var args = new object[] { msg, key };
			// ProcessCmdKey is protected and is called by reflection with an empty message.
			typeof(CorrectionControl).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Cc, args);
		}

		public void Dispose()
		{
			timer.Dispose();
			Form.Dispose();
			// The data file is closed first so the folder can be deleted.
			Db.Close();
			// An IOException is ignored, as a file in the folder may still be held open.
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}
}
