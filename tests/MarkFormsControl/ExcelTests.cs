/*
 * Drives the Excel import dialog and the form message-box helpers through a scripted user. ExcelUi
 * queues steps and runs each call on one shared background UI thread. While that call blocks in a
 * modal loop, a 150 ms timer takes the topmost visible form of that thread and offers it to the
 * head step. A matching step posts its action and is removed, so the steps fire strictly in order.
 * Each test then checks what the call returned, what the scripted user recorded, and that no step
 * was left over or timed out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using MarkBase.Result;
using MarkEntity.Other;
using MarkFormsControl;
using MarkFunction;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Tests.MarkFormsControl
{
    /// <summary>Plays the user: each step waits for the top form of the UI thread and acts on it (file picker, message box, dialog).</summary>
    sealed class ExcelUi
    {
        // One UI thread for every call, as the dialog is one shared form.
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        /// <summary>
        /// The consumer loop never ends. Because it is a background thread it does not keep the
        /// test process alive, and each queued action runs to completion before the next one
        /// starts.
        /// </summary>
        static ExcelUi() => new Thread(() => { foreach (var a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();

        /// <summary>
        /// The head step is tried against the top form on every tick until it returns true. A step
        /// that never matches stays queued, and Left then reports it.
        /// </summary>
        readonly Queue<Func<Form, bool>> steps = new Queue<Func<Form, bool>>();
        /// <summary>
        /// Each entry is a message box's caption and text joined by "|", in the order the boxes
        /// appeared.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Type names of every form that was on top during any tick, so a test can show that a form
        /// never appeared.
        /// </summary>
        public readonly HashSet<string> Seen = new HashSet<string>();
        /// <summary>
        /// Set when a call ran past 15 seconds and its forms were closed to unblock it.
        /// </summary>
        public bool TimedOut;
        public int Left => steps.Count;

        public ExcelUi Then(Func<Form, bool> step) { steps.Enqueue(step); return this; }
        /// <summary>
        /// Matches only when the top form is a T. The action is posted rather than run, so the
        /// timer tick returns first.
        /// </summary>
        public ExcelUi On<T>(Action<T> act) where T : Form => Then(f => f is T t && Post(f, () => act(t)));
        /// <summary>
        /// A null name answers the picker with Cancel. Otherwise the data path is typed into the
        /// picker's empty ComboBox of exactly that type, skipping derived combo boxes, and Open is
        /// pressed.
        /// </summary>
        public ExcelUi File(string name) => Then(f => f.GetType().Name == "DialogForm" && Post(f, () =>
        {
            if (name == null) { Click(f, "Cancel"); return; }
            f.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = ExcelTests.Data(name);
            Click(f, "Open");
        }));
        public ExcelUi Box(string button) => Then(f => f.GetType().Name == "MessageBoxForm" && Post(f, () =>
        {
            // Caption and the private msgbox_text field are read before the press, because the
            // press closes the box.
            Messages.Add(f.Text + "|" + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
            Click(f, button);
        }));
        /// <summary>
        /// BeginInvoke queues the action on the form's thread, so a modal window it opens runs its
        /// own loop outside the timer tick. Returning true always marks the step as used.
        /// </summary>
        static bool Post(Form f, Action a) { f.BeginInvoke(a); return true; }
        /// <summary>
        /// Direct child buttons are searched first, then nested controls with that name. The first
        /// whose Text or Name equals the argument is clicked, and First throws if none does.
        /// </summary>
        public static void Click(Control c, string name) => c.Controls.OfType<Button>().Concat(c.Controls.Find(name, true).OfType<Button>()).First(b => b.Text == name || b.Name == name).PerformClick();

        /// <summary>
        /// Blocks the test thread until the call finishes on the UI thread. The result comes back;
        /// an exception is rethrown with its original stack.
        /// </summary>
        public T Run<T>(Func<T> call)
        {
            T ret = default;
            ExceptionDispatchInfo err = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    // Drops a quit that Application.ExitThread on another thread (SysUp's) posted here, to the first UI thread.
                    Application.DoEvents();
                    var sw = Stopwatch.StartNew();
                    // A WinForms timer created on the UI thread, so Tick runs inside whichever
                    // modal loop the call is blocked in: picker, message box or ShowDialog.
                    var timer = new Timer { Interval = 150 };
                    timer.Tick += (s, e) =>
                    {
                        // Forms owned by other threads would need Invoke and are left out. The
                        // last visible form in OpenForms is treated as the top one.
                        var forms = Application.OpenForms.Cast<Form>().Where(f => f.Visible && !f.InvokeRequired).ToList();
                        if (sw.Elapsed.TotalSeconds > 15)
                        {
                            TimedOut = true;
                            // Newest first, so each nested modal loop unwinds in turn back to the
                            // call.
                            forms.Reverse();
                            forms.ForEach(f => f.Close());
                        }
                        else if (forms.Count > 0)
                        {
                            Seen.Add(forms.Last().GetType().Name);
                            // A step that returns false is kept and retried on the next tick
                            // against whatever form is then on top.
                            if (steps.Count > 0 && steps.Peek()(forms.Last())) steps.Dequeue();
                        }
                    };
                    timer.Start();
                    try { ret = call(); } catch (Exception ex) { err = ExceptionDispatchInfo.Capture(ex); }
                    // Disposing stops the timer so it cannot act on the forms of the next Run.
                    timer.Dispose();
                    done.Set();
                });
                done.Wait();
            }
            // Rethrown only after done is set, so a failing call still leaves the UI thread free
            // for the next test.
            err?.Throw();
            return ret;
        }
    }

    // Other tests answer any message box of the process: these run alone.
    [CollectionDefinition("Excel", DisableParallelization = true)]
    public class ExcelCollection { }

    [Collection("Excel")]
    public class ExcelTests
    {
        /// <summary>
        /// Test files live in data/MarkFormsControl under the test output directory.
        /// </summary>
        public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", "MarkFormsControl", name);

        /// <summary>
        /// Each mapping row is a Panel inside the control named flp, and its ComboBox is kept in
        /// the panel's Tag.
        /// </summary>
        static List<Panel> Rows(Form f) => f.Controls.Find("flp", true)[0].Controls.OfType<Panel>().ToList();
        static ComboBox Combo(Panel row) => (ComboBox)row.Tag;

        /// <summary>
        /// The first array holds the column names, then one array per row. DBNull becomes "null"
        /// and any other value is cast to string, so a non-text cell would throw.
        /// </summary>
        static string[][] Table(DataTable dt) => new[] { dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray() }
            .Concat(dt.Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(v => v is DBNull ? "null" : (string)v).ToArray())).ToArray();

        [Fact]
        public void SelectDatas_PicksFile_PreselectsMatches_ReturnsMappedRows()
        {
            var seen = new List<object>();
            var ui = new ExcelUi().File("Excel.xlsx").On<FormExcelSelect>(f =>
            {
                foreach (var row in Rows(f))
                {
                    seen.Add(row.Controls.OfType<Label>().First().ForeColor);
                    seen.Add(Combo(row).SelectedItem);
                    seen.Add(Combo(row).BackColor);
                }
                ExcelUi.Click(f, "btnOk");
            });
            var ret = ui.Run(() => FormExcelSelect.SelectDatas("*姓名", "考号", "性别"));

            Assert.False(ui.TimedOut);
            Assert.Equal(0, ui.Left);
            // One triple per row: label colour, selected item, combo back colour. The starred
            // field's label is red, matched combos are light sky blue, and the unmatched field
            // shows its placeholder on white.
            Assert.Equal(new object[] { Color.Red, "姓名", Color.LightSkyBlue, SystemColors.ControlText, "考号", Color.LightSkyBlue, SystemColors.ControlText, "请选择性别", Color.White }, seen);
            Assert.False(ret.isError(), ret.Message);
            // Only the two matched fields come back as columns, followed by the two data rows.
            Assert.Equal(new[] { new[] { "姓名", "考号" }, new[] { "张三", "20230001" }, new[] { "李四", "20230002" } }, Table(ret.Data));
        }

        [Fact]
        public void SelectDatas_RequiredFieldUnmapped_SaysSo_ThenCancelReturnsCancel()
        {
            // OK with the starred field unmapped raises a message box and leaves the form open.
            // The second On step therefore finds the form again and presses button2.
            var ui = new ExcelUi().File("Excel.xls").On<FormExcelSelect>(f => ExcelUi.Click(f, "btnOk")).Box("OK")
                .On<FormExcelSelect>(f => ExcelUi.Click(f, "button2"));
            var ret = ui.Run(() => FormExcelSelect.SelectDatas("考号", "*性别"));

            Assert.False(ui.TimedOut);
            Assert.Equal(0, ui.Left);
            Assert.Equal(new[] { "|*性别对应项未选择" }, ui.Messages);
            Assert.True(ret.isError());
            // Cancel comes back as an error with an empty message and no data.
            Assert.Equal("", ret.Message);
            Assert.Null(ret.Data);
        }

        [Fact]
        public void SelectColumns_FileFirst_WritesChosenSheetAndColumnIndexes()
        {
            var columns = ExcelColumns.FromField("*名字", "学号", "备注");
            bool? pickerShown = null;
            var ui = new ExcelUi().File("Excel.xls").On<FormExcelSelect>(f =>
            {
                pickerShown = f.Controls.Find("pnlSelect", true)[0].Visible;
                ((ComboBox)f.Controls.Find("cmbSheet", true)[0]).SelectedIndex = 1;
                // SelectedIndex 1 ends as ColIndex 0, so the combo's first entry stands for no
                // column.
                Combo(Rows(f)[2]).SelectedIndex = 1;
                ExcelUi.Click(f, "btnOk");
            });
            var ret = ui.Run(() => FormExcelSelect.SelectColumns(columns, true));

            Assert.False(ui.TimedOut);
            Assert.False(ret.isError(), ret.Message);
            // When the file is chosen first, the picker panel stays hidden.
            Assert.False(pickerShown);
            Assert.Equal("Sheet2", columns.SheetName);
            Assert.Equal(new[] { 1, 0, 0 }, columns.Select(c => c.ColIndex));
        }

        [Theory]
        [InlineData("ExcelBad.xlsx", "读取excel文件失败:")]
        [InlineData(null, "")]
        public void SelectColumns_FileFirst_UnreadableOrNoFile_ReturnsWithoutDialog(string file, string message)
        {
            var ui = new ExcelUi().File(file);
            var ret = ui.Run(() => FormExcelSelect.SelectColumns(ExcelColumns.FromField("*姓名"), true));

            Assert.Equal(0, ui.Left);
            Assert.True(ret.isError());
            Assert.StartsWith(message, ret.Message);
            // No step targets FormExcelSelect, so its absence from Seen shows the dialog never
            // opened after the failed read or the cancel.
            Assert.DoesNotContain(nameof(FormExcelSelect), ui.Seen);
        }

        [Theory]
        [InlineData("Excel.xlsx")]
        [InlineData("Excel.xls")]
        public void ExcelFunction_ReadsSheetHeadersAndRows(string file)
        {
            var sheets = ExcelFunction.ExcelSheetColumns(Data(file));
            Assert.False(sheets.isError(), sheets.Message);
            Assert.Equal(new[] { "学生", "Sheet2" }, sheets.Data.Keys);
            Assert.Equal(new[] { "考号", "姓名", "班级" }, sheets.Data["学生"]);

            var columns = ExcelColumns.FromField("*姓名", "性别");
            columns.MatchColumns(sheets.Data["学生"].ToArray());
            var all = ExcelFunction.ExcelToDataTable(Data(file), "学生", false, columns, true);
            // With false as the fourth argument, the header line is returned as the first data
            // row. The unmatched field reads null in every row.
            Assert.Equal(new[] { new[] { "姓名", "性别" }, new[] { "姓名", "null" }, new[] { "张三", "null" }, new[] { "李四", "null" } }, Table(all.Data));
        }

        [Fact]
        public void MappingRules_MatchIgnoresStarAndBlanks_RematchResets_ErrorsReturned()
        {
            var columns = ExcelColumns.FromField("*姓名", "考号", "性别");
            columns.MatchColumns(new[] { "考号", " 姓名 ", "班级" });
            // "*姓名" found " 姓名 " at index 1, so the star and surrounding spaces are ignored; the
            // field with no header gets -1.
            Assert.Equal(new[] { 1, 0, -1 }, columns.Select(c => c.ColIndex));
            columns.MatchColumns(new[] { "学号", "名字" });
            // A second match with no hits resets the earlier indexes to -1 rather than keeping
            // them.
            Assert.Equal(new[] { -1, -1, -1 }, columns.Select(c => c.ColIndex));

            Assert.Equal("excel中未找到表:成绩", ExcelFunction.ExcelToDataTable(Data("Excel.xlsx"), "成绩", true, columns, false).Message);
            Assert.StartsWith("读取excel文件失败:", ExcelFunction.ExcelToDataTable(Data("none.xlsx"), "学生", true, columns, false).Message);
            Assert.True(ExcelFunction.ExcelSheetColumns(Data("ExcelBad.xlsx")).isError());
        }

        [Fact]
        public void FormExtensions_MsgBoxAndShowError_ShowTheirMessages()
        {
            // One OK answer per helper call, recorded in call order.
            var ui = new ExcelUi().Box("OK").Box("OK").Box("OK").Box("OK");
            var open = ui.Run(() =>
            {
                using (var f = new Form())
                {
                    f.Show();
                    f.MsgBox("共{0}条,{1}", "3", "完成");
                    f.MsgBox(new ReturnRet("保存失败"));
                    f.ShowError(new ReturnRet("考号不存在"));
                    f.ShowError('1', "无权限");
                    return f.Visible;
                }
            });
            Assert.True(open);
            Assert.Equal(new[] { "信息提示|共3条,完成", "信息提示|保存失败", "错误信息提示|考号不存在", "错误信息提示|无权限" }, ui.Messages);
        }

        [Fact]
        public void FormExtensions_ShowErrorCode9_ClosesModalForm()
        {
            var ui = new ExcelUi().Box("OK");
            var result = ui.Run(() =>
            {
                using (var f = new Form())
                {
                    // Raised from Shown so the modal loop of ShowDialog is already running when
                    // the box appears.
                    f.Shown += (s, e) => f.ShowError('9', "无权限");
                    return f.ShowDialog();
                }
            });
            Assert.False(ui.TimedOut);
            // Code '9' shows its own text instead of the one passed and ends the dialog with a
            // result other than OK.
            Assert.Equal(new[] { "错误信息提示|系统需要重新登录" }, ui.Messages);
            Assert.NotEqual(DialogResult.OK, result);
        }

        [Fact]
        public void FormExtensions_ConfirmAndConfirmYN_ReturnTheAnswer()
        {
            var ui = new ExcelUi().Box("OK").Box("No").Box("No");
            var answers = ui.Run(() =>
            {
                using (var f = new Form())
                {
                    f.Show();
                    return new[] { f.Confirm("删除{0}张?", "3"), f.ConfirmYN("确认?"), f.ConfirmYN("上传{0}?", "A") };
                }
            });
            Assert.Equal(new[] { "请确认操作|删除3张?", "请确认操作|确认?", "请确认操作|上传A?" }, ui.Messages);
            // OK answers true; No answers false for both ConfirmYN calls.
            Assert.Equal(new[] { true, false, false }, answers);
        }
    }
}
