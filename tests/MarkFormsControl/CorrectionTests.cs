using System;
using System.Linq;
using System.Windows.Forms;
using MarkEntity.Enums;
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
	}
}
