using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MarkBase.Result;
using MarkEntity.Constant;
using MarkEntity.Enums;
using MarkEntity.Read;
using MarkFormsControl;
using MarkFormsControl.ErrorCorrection;
using MarkService;
using Xunit;

namespace Tests.MarkFormsControl
{
	[Collection("MarkData")]
	public class CorrectionTests
	{
		// Job 1: a click on an erroring cell opens its view titled with the error; a value the block rejects
		// shows its message, 提交 saves (rechecked, through the caller's handler) and moves to the next error.
		[Fact]
		public void ClickedErrorOpensItsViewAndSubmitMovesToTheNext()
		{
			using var b = new CorrectionBench();
			b.Click(2, 3);
			Assert.Equal(("CorrectionOmr", true, "选择题错误"), (b.ViewName, b.View.Visible, b.Error));
			var box = b.Find<TextBox>(b.View, null);
			Assert.Equal("AB", box.Text);
			box.Text = "E";
			b.Press("提交");
			Assert.Contains("不是有效选项", Assert.Single(b.Messages));
			Assert.Equal((3, 1), (b.Ud(2, 3).BlockValue[0], b.Sheet(2).ReadState));
			box.Text = "A";
			b.Press("提交");
			Assert.Equal((1, 0, 0), (b.Ud(2, 3).BlockValue[0], b.Ud(2, 3).readErrorNumber, b.Sheet(2).ReadState));
			Assert.Equal(new[] { "change:3:2024003" }, b.Calls);
			Assert.Equal(("A", 0), (b.Saved(2).AnswersObj[3].BlockString, b.Saved(2).ReadState));
			// The next error: the absent mark of the next sheet.
			Assert.Equal((3, "6"), (b.Grid.CurrentCell.RowIndex, b.Grid.CurrentCell.OwningColumn.Name));
			Assert.Equal(("CorrectionMiss", "缺考"), (b.ViewName, b.Error));
		}

		// Job 2: the exam-number view shows the roster student of the typed number and a number suggested from
		// the neighbouring sheets; its list offers the students; a number already on another sheet is refused.
		[Fact]
		public void ExamNumberViewLooksUpListsSuggestsAndRefuses()
		{
			using var b = new CorrectionBench();
			b.Click(1, 0);
			Assert.Equal(("CorrectionNoError", "考号不存在", b.Ud(1, 1)), (b.ViewName, b.Error, b.Cc.currentUploadData));
			var box = b.Find<TextBoxValue>(b.View, null);
			Assert.Equal(("2024002", "已智能匹配：李四(2024002)"), (box.Text, b.Text("lblSmart")));
			Assert.Equal(("李四", "01", "2"), (b.Text("lblUserCode"), b.Text("lblExam"), b.Text("lblSeat")));
			b.Find<CheckBox>(b.View, "只显示未匹配学生").Checked = false;
			box.Text = "王";
			Assert.Equal("无", b.Text("lblUserCode"));
			b.Typed(box);
			Assert.True(b.Cc.autoMenu.Visible);
			var menu = typeof(global::MarkFormsControl.Menu.AutocompleteMenu);
			var shown = (ListBox)menu.GetField("list", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b.Cc.autoMenu);
			Assert.Equal(new[] { "王五 2024003 一中" }, shown.Items.Cast<global::MarkFormsControl.Menu.AutocompleteItem>().Select(i => i.MenuText));
			menu.GetMethod("selectCurrent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b.Cc.autoMenu, null);
			Assert.Equal(("2024003", "王五", false), (box.Text, b.Text("lblUserCode"), b.Cc.autoMenu.Visible));
			b.Press("提交");
			Assert.Equal("考号2024003已经有答题卡", Assert.Single(b.Messages));
			Assert.Equal(("", ReadErrorType.考号不存在 | ReadErrorType.考号重复), (b.Sheet(1).ExamNumber, b.Sheet(1).ReadState));
			box.Text = "2024004";   // the list finds a student by exam number too
			b.Typed(box);
			Assert.Equal(new[] { "赵六 2024004 一中" }, shown.Items.Cast<global::MarkFormsControl.Menu.AutocompleteItem>().Select(i => i.MenuText));
			b.Cc.autoMenu.Hide();
			b.Find<CheckBox>(b.View, "只显示未匹配学生").Checked = true;
			box.Text = "2024";
			b.Typed(box);
			Assert.Equal(new[] { "2024002" }, shown.Items.Cast<global::MarkFormsControl.Menu.AutocompleteItem>().Select(i => i.Text));
			box.Text = "2024002";
			b.Press("提交");
			Assert.Equal(("2024002", 0), (b.Sheet(1).ExamNumber, b.Sheet(1).ReadState));
			Assert.Equal(("2024002", "2024002"), (b.Saved(1).ExamNumber, b.Saved(1).AnswersObj[1].BlockString));
		}

		// Job 2: a neighbouring sheet whose exam number is shorter than two digits gives no suggestion.
		[Fact]
		public void ExamNumberViewSuggestsNothingFromAShortNeighbour()
		{
			using var b = new CorrectionBench();
			b.Db.ExecuteNonQuery(null, "update mk_user_sheet_pages set exam_number='7' where exam_number='2024001'");
			b.Click(1, 0);
			Assert.Equal(("CorrectionNoError", "", "2024099"), (b.ViewName, b.Text("lblSmart"), b.Find<TextBoxValue>(b.View, null).Text));
		}

		// Job 3: the duplicate view (single-sheet mode) shows the ID blocks of the sheets side by side and loads the one clicked.
		[Fact]
		public void DuplicateViewShowsTheIdBlocksAndLoadsTheClickedSheet()
		{
			using var b = new CorrectionBench(true);
			b.Cc.showUserExist("2024001", new List<ReadData> { b.Sheet(0), b.Sheet(2) });
			Assert.Equal("CorrectionNoDuplicate", b.ViewName);
			var strip = (MarkPictureBox)typeof(CorrectionNoDuplicate).GetField("pic", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b.View);
			Assert.Equal(new Size(210, 143), strip.Image.Size);   // two 100-pixel blocks and the gap
			Assert.Equal(("2024001", b.Sheet(0)), (b.Find<TextBoxValue>(b.View, null).Text, b.Cc.currentReadData));
			var p = strip.PointToScale(new Point(150, 50));
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(strip, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
			Assert.Equal(("2024003", b.Sheet(2), b.Ud(2, 1)), (b.Find<TextBoxValue>(b.View, null).Text, b.Cc.currentReadData, b.Cc.currentUploadData));
			Assert.Equal(b.Sheet(2), b.Datas.SelectedItem);
			Assert.NotNull(b.Pic.ImageMat);
		}

		// Job 4: the absent view confirms the mark (asking when objective answers are marked) or clears it.
		[Fact]
		public void AbsentViewConfirmsOrClearsTheMark()
		{
			using var b = new CorrectionBench();
			b.Click(3, 6);
			Assert.Equal(("CorrectionMiss", "缺考"), (b.ViewName, b.Error));
			b.Press("确认本考生缺考(&A)");
			Assert.Equal("本答题卡存在客观题填涂，确认是缺考吗？", Assert.Single(b.Messages));
			Assert.Equal((1, true, 0), (b.Ud(3, 6).BlockValue[0], b.Ud(3, 6).isProof, b.Sheet(3).ReadState));
			Assert.Equal("CorrectionOptional", b.ViewName);   // moved on to the next error
			b.Click(3, 6);
			b.Press("本考生不是缺考(&S)");
			Assert.Equal("确认要把所选择的答题卡设置为非缺考吗", b.Messages[1]);
			Assert.Equal((0, 0), (b.Ud(3, 6).BlockValue[0], b.Saved(3).AnswersObj[6].BlockValue[0]));
			Assert.Equal(new[] { "change:3:2024004", "change:3:2024004", "batch" }, b.Calls);
			b.Click(3, 6);
			b.View.CurrentReadData = null;   // no open sheet: the mark is still confirmed
			b.Press("确认本考生缺考(&A)");
			Assert.Equal(1, b.Ud(3, 6).BlockValue[0]);
		}

		// Job 4: the optional view ticks the marked options; a click saves the ticked ones and stays.
		[Fact]
		public void OptionalViewSavesTheTickedOptions()
		{
			using var b = new CorrectionBench();
			b.Click(4, 8);
			Assert.Equal(("CorrectionOptional", "选做题错误"), (b.ViewName, b.Error));
			var boxes = b.View.Controls.OfType<CheckBox>().Where(c => c.Visible).OrderBy(c => c.Left).ToList();
			Assert.Equal(new[] { "A(&A)", "B(&B)", "C(&C)", "D(&D)" }, boxes.Select(c => c.Text));
			Assert.Equal(new[] { true, true, true, false }, boxes.Select(c => c.Checked));
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(boxes[2], new object[] { EventArgs.Empty });
			Assert.Equal(("AB", 0, 0), (b.Ud(4, 8).BlockString, b.Ud(4, 8).readErrorNumber, b.Sheet(4).ReadState));
			Assert.Equal("AB", b.Saved(4).AnswersObj[8].BlockString);
			Assert.Equal((4, "8"), (b.Grid.CurrentCell.RowIndex, b.Grid.CurrentCell.OwningColumn.Name));
		}

		// Job 4: the subject view (single-sheet mode) offers the subjects and moves the sheet to the one clicked.
		[Fact]
		public void SubjectViewMovesTheSheet()
		{
			using var b = new CorrectionBench(true);
			b.Cc.CurrentErrorType = ReadErrorType.科目错误;
			b.Sheet(0).ReadMessage.Add(ReadErrorType.科目错误);
			b.Cc.SetCurrentData(b.Grid.Rows[0], null);
			Assert.Equal(("CorrectionSubjectError", "科目错误"), (b.ViewName, b.Error));
			Assert.Equal(Color.Red, b.Find<Button>(b.View, "语文").ForeColor);
			b.Press("数学");
			Assert.Equal("确认要把所选择的答题卡转到\"数学\"科目吗", Assert.Single(b.Messages));
			Assert.Equal((2L, 20L), (b.Sheet(0).TestPaperId, b.Sheet(0).SheetBlockId));
			Assert.Equal(new[] { "change:2:2024001", "batch" }, b.Calls);
			Assert.Equal("2024001", Assert.Single(DBHelper.GetReadDatas(2)).ExamNumber);
			b.Cc.currentSheets.RemoveAt(1);
			b.View.SetValue((UploadData)null);   // fewer subjects than buttons: the spare one is hidden
			Assert.False(b.Find<Button>(b.View, "数学").Visible);
		}

		// Job 4: the image view clears the image error, calls the caller's reading or deletes the sheet.
		[Fact]
		public void ImageErrorViewClearsReadsOrDeletes()
		{
			using var b = new CorrectionBench();
			b.Click(5, 0);
			Assert.Equal(("CorrectionSizeError", "图片尺寸错误"), (b.ViewName, b.Error));
			b.Press("手动识别");
			b.Press("图片正确(&A)");
			Assert.Equal((0, 0), (b.Sheet(5).ReadState, b.Saved(5).ReadState));
			b.Press("删除当前答题卡(&D)");
			Assert.Equal(new[] { "确认要把所选择的答题卡图片设为正确吗", "确定要删除当前考号为2024006答题卡吗？" }, b.Messages);
			Assert.Equal(new[] { "read", "change:3:2024006", "batch", "change:1:2024006" }, b.Calls);
			Assert.Equal((5, 5), (b.Datas.Rows.Count, DBHelper.GetReadDatas(1).Count));
		}

		// Job 4: the barcode view saves the typed text; not identified and other errors call the caller's reading.
		[Fact]
		public void BarcodeNotIdentifiedAndOtherViews()
		{
			using var b = new CorrectionBench();
			b.Ud(0, 9).readErrorNumber = ReadErrorType.条码为空;
			b.Click(0, 9);
			Assert.Equal(("CorrectionBarcode", "条码为空"), (b.ViewName, b.Error));
			b.Find<TextBox>(b.View, null).Text = "B77";
			b.Press("提交");
			Assert.Equal(("B77", 0), (b.Saved(0).AnswersObj[9].BlockString, b.Ud(0, 9).readErrorNumber));
			b.Sheet(0).ReadMessage.Add(ReadErrorType.其他错误);
			b.Click(0, 0);
			Assert.Equal("CorrectionOther", b.ViewName);
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b.Find<LinkLabel>(b.View, null), new object[] { EventArgs.Empty });
			b.Cc.CurrentErrorType = ReadErrorType.未识别;
			b.Sheet(0).ReadMessage.Add(ReadErrorType.未识别);
			typeof(CorrectionControl).GetField("tabCheckModel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(b.Cc, true);
			b.Cc.SetCurrentData(b.Grid.Rows[0], null);
			Assert.Equal(("CorrectionNotIden", "未识别"), (b.ViewName, b.Error));
			b.Press("完成识别(&A)");
			Assert.Equal(new[] { "change:3:2024001", "start", "start" }, b.Calls);
		}

		// Job 5: 批量确认 confirms the selected sheets with answer errors in one transaction; cancelled, nothing changes.
		[Fact]
		public void ForcePassConfirmsTheSelectedSheets()
		{
			using var b = new CorrectionBench();
			b.Click(2, 3);
			foreach (var i in new[] { 2, 3, 4 }) b.Sheet(i).Selected = 1;
			b.Reply = DialogResult.Cancel;
			b.Cc.Controls.OfType<ToolStrip>().First().Items["tsbForcePass"].PerformClick();
			Assert.Equal((1, 32768), (b.Sheet(2).ReadState, b.Sheet(4).ReadState));
			b.Reply = DialogResult.OK;
			b.Cc.Controls.OfType<ToolStrip>().First().Items["tsbForcePass"].PerformClick();
			Assert.Equal("确认要把所选择的 3 张答题卡批量确认吗", b.Messages[1]);
			Assert.Equal((0, 4, 0), (b.Sheet(2).ReadState, b.Sheet(3).ReadState, b.Sheet(4).ReadState));
			var u = b.Saved(4).AnswersObj[8];
			Assert.Equal((0, true, true), (u.readErrorNumber, u.isProof, u.isProofBatch));
			Assert.Equal(new[] { "batch", "change:3:2024005", "change:3:2024003", "batch" }, b.Calls);
			Assert.True(b.Datas.Rows.RaiseListChangedEvents);
		}

		// Job 5: a write the data file refuses is shown: a single save (提交) stays on its cell, a batch (设置为非缺考 of
		// two sheets, 批量确认) is rolled back whole.
		[Fact]
		public void ARefusedWriteIsShownAndItsBatchRolledBack()
		{
			using var b = new CorrectionBench();
			b.Db.ExecuteNonQuery(null, "create trigger refuse before update on mk_user_sheet_pages when old.exam_number in ('2024001', '2024003', '2024005') begin select raise(abort, '写入失败'); end");
			b.Click(2, 3);
			b.Find<TextBox>(b.View, null).Text = "A";
			b.Press("提交");
			Assert.Equal((2, "3", "AB"), (b.Grid.CurrentCell.RowIndex, b.Grid.CurrentCell.OwningColumn.Name, b.Saved(2).AnswersObj[3].BlockString));
			b.Click(3, 6);
			b.Sheet(0).Selected = b.Sheet(3).Selected = 1;
			b.Press("本考生不是缺考(&S)");
			Assert.Equal(1, b.Saved(3).AnswersObj[6].BlockValue[0]);   // saved before the refused sheet, rolled back
			b.Sheet(4).Selected = 1;
			b.Cc.Controls.OfType<ToolStrip>().First().Items["tsbForcePass"].PerformClick();
			Assert.Equal(5, b.Messages.Count);
			Assert.All(new[] { 0, 2, 4 }, i => Assert.Contains("写入失败", b.Messages[i]));
		}

		// Job 5: 设空白卷 blanks the current sheet's objective answers; 回退 goes back to the last saved cell;
		// 水平图片 switches the picture box to GotoPoint; 跳转 sets and saves the jump rules.
		[Fact]
		public void SetEmptyGoBackHorizontalAndJumpRules()
		{
			using var b = new CorrectionBench();
			var items = b.Cc.Controls.OfType<ToolStrip>().First().Items;
			b.Click(0, 3);
			items["tsmSetEmpty"].PerformClick();
			Assert.Equal("确认要把所选择的答题卡答案清空吗", Assert.Single(b.Messages));
			Assert.Equal(("", 0), (b.Saved(0).AnswersObj[3].BlockString, b.Saved(0).AnswersObj[8].BlockValue[0]));
			b.Click(2, 3);
			b.Find<TextBox>(b.View, null).Text = "C";
			b.Press("提交");
			Assert.Equal("CorrectionMiss", b.ViewName);
			items["tsbGoBack"].PerformClick();
			Assert.Equal((2, "3", "CorrectionOmr"), (b.Grid.CurrentCell.RowIndex, b.Grid.CurrentCell.OwningColumn.Name, b.ViewName));
			Assert.Equal("C", b.Find<TextBox>(b.View, null).Text);
			((ToolStripButton)items["tsbHorizontal"]).PerformClick();
			Assert.Equal(PictureAction.GotoPoint, b.Pic.CurrentAction);
			b.Cc.hide();
			Assert.Equal((PictureAction.None, DataGridViewSelectionMode.FullRowSelect), (b.Pic.CurrentAction, b.Grid.SelectionMode));
			b.Dialog = f =>
			{
				if (!(f is FormJump)) return false;
				b.Find<CheckBox>(f, "停在单独确认过的题目").Checked = true;
				b.Find<Button>(f, "确定").PerformClick();
				return true;
			};
			items["tsbGoRule"].PerformClick();
			Assert.Equal((34, "34"), (Global.ParaSys.CorrectJump, SysParaService.GetValue("CorrectJump")));
		}

		// Job 5: Ctrl+Down/Up jump to the next or previous error (a row error before the row's cells going down,
		// landing on its exam-number cell, which the caller opens as a click on it); plain arrows move one cell;
		// Ctrl+Right first replays the cells saved.
		[Fact]
		public void CtrlArrowsJumpBetweenErrors()
		{
			using var b = new CorrectionBench();
			b.Grid.CurrentCell = b.Grid[1, 0];
			string At() => b.Grid.CurrentCell.RowIndex + ":" + b.Grid.CurrentCell.OwningColumn.Name + ":" + b.ViewName;
			b.Key(Keys.Control | Keys.Down);
			Assert.Equal("1:1:CorrectionOmr", At());
			// A handwriting cell is passed when its own sheet has an exam number, though the open one has none.
			(b.Ud(2, 1).blockValueType, b.Ud(2, 1).readErrorNumber) = (RectValueType.HandWrite, ReadErrorType.选择题错误);
			b.Key(Keys.Control | Keys.Down);
			Assert.Equal("2:3:CorrectionOmr", At());
			b.Key(Keys.Right);
			Assert.Equal("2:4:CorrectionOmr", At());
			b.Key(Keys.Control | Keys.Up);
			Assert.Equal("1:1:CorrectionOmr", At());
			b.Key(Keys.Control | Keys.Up);
			Assert.Equal("1:1:CorrectionOmr", At());
			Assert.Equal("已经到达第一个", Assert.Single(b.Messages));
			b.Click(2, 3);
			b.Find<TextBox>(b.View, null).Text = "A";
			b.Press("提交");
			b.Key(Keys.Control | Keys.Right);
			Assert.Equal("2:3:CorrectionOmr", At());   // the saved cell comes back first
		}

		// getErrorByRowAndCel: the code a clicked cell (or, without one, the row) opens.
		[Theory]
		[InlineData(RectValueType.HandWrite, 1, 0, true, 64)]
		[InlineData(RectValueType.SingleSelect, 1, 0, true, 1)]
		[InlineData(RectValueType.HandWrite, 0, 32 | 8192, true, 32)]
		[InlineData(RectValueType.HandWrite, 0, 8288, true, 64)]
		[InlineData(RectValueType.HandWrite, 0, 8192, true, 8192)]
		[InlineData(RectValueType.SingleSelect, 0, 64, true, 0)]
		[InlineData(RectValueType.SingleSelect, 0, 4 | 256, false, 256)]
		[InlineData(RectValueType.SingleSelect, 0, 4, false, 0)]
		public void ErrorCodeOfACellOrRow(RectValueType type, int error, int state, bool cell, int code)
		{
			using var b = new CorrectionBench();
			var u = b.Ud(0, 3);
			(u.blockValueType, u.readErrorNumber, b.Sheet(0).ReadMessage.ReadState) = (type, error, state);
			var ret = typeof(CorrectionControl).GetMethod("getErrorByRowAndCel", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(DataGridViewRow), typeof(DataGridViewCell) }, null)
				.Invoke(b.Cc, new object[] { b.Grid.Rows[0], cell ? b.Grid["3", 0] : null });
			Assert.Equal(code, (ret as ReturnRet)?.Code ?? 0);
		}

		// canJumpTo: which cells the CorrectJump bits make stops.
		[Theory]
		[InlineData(2, 3, "proof", true)]
		[InlineData(4, 3, "proof", false)]
		[InlineData(4, 3, "batch", true)]
		[InlineData(2, 3, "batch", false)]
		[InlineData(8, 9, "empty", true)]
		[InlineData(8, 3, "zero", true)]
		[InlineData(8, 6, "zero", false)]
		[InlineData(16, 8, "all", true)]
		[InlineData(16, 8, "", false)]
		[InlineData(64, 3, "diff", true)]
		[InlineData(32, 3, "error", true)]
		[InlineData(33, 3, "error", false)]
		public void JumpRuleBits(int jump, short code, string state, bool stop)
		{
			using var b = new CorrectionBench();
			Global.ParaSys.CorrectJump = jump;
			b.Cc.CurrentErrorTypes = ReadErrorType.缺考;
			var u = b.Ud(0, code);
			u.isProof = state == "proof" || state == "batch";
			u.isProofBatch = state == "batch";
			u.DifferentValue = state == "diff";
			if (state == "empty") u.BlockString = "";
			if (state == "zero") u.BlockValue[0] = 0;
			if (state == "all") u.BlockValue[0] = 15;
			if (state == "error") u.readErrorNumber = ReadErrorType.选择题错误;
			Assert.Equal(stop, (bool)typeof(CorrectionControl).GetMethod("canJumpTo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b.Cc, new object[] { u }));
		}
	}
}
