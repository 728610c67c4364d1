/*
 * Drives SysUp's FormUpdate and UpdateStatus against the fixture's server and against one-off TCP
 * servers. Form tests show the window, set the address and click buttons through private fields.
 * They then wait in Until for the run to end and check visible controls, grid rows and files in
 * the update and program folders. Lower-level tests build an UpdateStatus directly, point it at an
 * address from Serve and collect the errors it reports. The constructor calls Reset, so each test
 * starts without files left by earlier ones.
 */
extern alias SysUp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using SysUp::SysUp;
using Xunit;
using static Tests.SysUp.Env;

namespace Tests.SysUp
{
	/// <summary>
	/// IClassFixture shares one Env, and so one server, across all tests of the class.
	/// </summary>
	public class SysUpTests : IClassFixture<Env>
	{
		readonly Env env;
		public SysUpTests(Env env)
		{
			this.env = env;
			env.Reset();
		}

		/// <summary>
		/// DoEvents lets the shown form finish loading before a non-null address is written into
		/// txtUrl.
		/// </summary>
		static FormUpdate Open(string url)
		{
			var f = new FormUpdate();
			f.Show();
			Application.DoEvents();
			if (url != null)
				Get<TextBox>(f, "txtUrl").Text = url;
			return f;
		}
		static UpdateStatus Status(FormUpdate f) => Get<UpdateStatus>(f, "updateStatus");
		static void Click(FormUpdate f, string button) => Get<Button>(f, button).PerformClick();
		static bool Visible(FormUpdate f, string control) => Get<Control>(f, control).Visible;
		// The run has ended and the window has shown it (the status is set before the last showControl).
		static void Ended(FormUpdate f) => Until(() => Status(f).status == UpdateStatus.endStatus && !Visible(f, "btnStop"));
		/// <summary>
		/// Maximum equals Big only while big.bin is being counted, so a value strictly between 0
		/// and Big means the download is part-way through it.
		/// </summary>
		static bool InBigFile(FormUpdate f)
		{
			var bar = Get<ProgressBar>(f, "bar");
			return bar.Maximum == Big && bar.Value > 0 && bar.Value < Big;
		}
		/// <summary>
		/// Lowercase hex MD5, as List puts it into the file list.
		/// </summary>
		static string Md5(byte[] data) => string.Concat(MD5.Create().ComputeHash(data).Select(b => b.ToString("x2")));

		[Fact]
		public void Job1_WindowShowsTitleAndAddressFromIni()
		{
			using var f = Open(null);
			Assert.Equal("升级测试", f.Text);
			Assert.Equal(IniUrl, Get<TextBox>(f, "txtUrl").Text);
			Assert.True(Visible(f, "pnlStep1"));
		}

		[Fact]
		public void Job2_StartListsFilesDownloadsNewerOnesAndOffersFinish()
		{
			using var f = Open(env.Url);
			bool moved = false;
			Click(f, "btnStart");
			// The non-short-circuit & samples InBigFile on every poll, and moved records whether
			// any poll caught big.bin part-way through.
			Until(() => (moved |= InBigFile(f)) & Status(f).status == UpdateStatus.endStatus & !Visible(f, "btnStop"));
			Assert.True(moved);
			Assert.False(Status(f).isError);
			Assert.True(Visible(f, "btnFinish"));
			Assert.False(Visible(f, "btnPre") || Visible(f, "btnResume") || Visible(f, "txtMessage"));
			var rows = Get<DataGridView>(f, "dataGridView1").Rows.Cast<DataGridViewRow>();
			// Every file is listed in the order of env.Files with a download-complete status, and
			// its copy in the update folder matches the served bytes.
			Assert.Equal(env.Files.Select(n => n + " 下载完成"), rows.Select(r => r.Cells[0].Value + " " + r.Cells[1].Value));
			foreach (var n in env.Files)
				Assert.Equal(File.ReadAllBytes(env.Served(n)), File.ReadAllBytes(env.Update(n)));
		}

		[Fact]
		public void Job2_AddressWhereNothingAnswersShowsErrorAndPreviousStepGoesBack()
		{
			using var f = Open("http://127.0.0.1:1/");
			Click(f, "btnStart");
			Ended(f);
			Assert.True(Status(f).isError);
			Assert.True(Visible(f, "txtMessage") && Visible(f, "btnResume") && Visible(f, "btnPre"));
			Assert.StartsWith("下载列表失败:", Get<TextBox>(f, "txtMessage").Text);
			// The previous-step button returns to step 1 and clears the file list.
			Click(f, "btnPre");
			Assert.True(Visible(f, "pnlStep1"));
			Assert.False(Visible(f, "pnlStep2") || Visible(f, "txtMessage"));
			Assert.Empty(Status(f).files);
		}

		[Fact]
		public void Job3_StopEndsTheCurrentFileAndResumeDownloadsTheRest()
		{
			using var f = Open(env.Url);
			Click(f, "btnStart");
			Until(() => InBigFile(f));
			Click(f, "btnStop");
			Ended(f);
			// Stopping during big.bin leaves it unfinished. a.txt needs no more downloading,
			// big.bin and sub/b.txt still do, and b.txt never reached the update folder.
			Assert.True(Status(f).isError && Status(f).stoping);
			Assert.True(Visible(f, "btnResume") && Visible(f, "btnPre"));
			Assert.False(Visible(f, "btnFinish"));
			Assert.Equal(new[] { false, true, true }, Status(f).files.Select(i => i.needDownLoad()));
			Assert.False(File.Exists(env.Update(env.Files[2])));
			Click(f, "btnResume");
			Ended(f);
			Assert.False(Status(f).isError);
			// After resuming, every file is downloaded and waits to be copied.
			Assert.True(Status(f).files.All(i => i.needCopy()));
			Assert.True(Visible(f, "btnFinish"));
		}

		[Fact]
		public void Job4_FinishCopiesFilesWithServerTimeStartsExeAndCloses()
		{
			// The form is not disposed with using, because Finish closes the window itself.
			var f = Open(env.Url);
			Click(f, "btnStart");
			Ended(f);
			var times = Status(f).files.ToDictionary(i => i.fileName, i => DateTime.ParseExact(i.datetime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
			Click(f, "btnFinish");
			Until(() => f.IsDisposed || !f.Visible);
			foreach (var n in env.Files)
			{
				Assert.Equal(File.ReadAllBytes(env.Served(n)), File.ReadAllBytes(env.Local(n)));
				// Copied files carry the server's datetime as their last write time and no longer
				// sit in the update folder.
				Assert.Equal(times[n], File.GetLastWriteTime(env.Local(n)));
				Assert.False(File.Exists(env.Update(n)));
			}
			Until(() => File.Exists(env.Started) && File.ReadAllText(env.Started).Length > 0);
			// echo adds a line break, hence the Trim.
			Assert.Equal(Param, File.ReadAllText(env.Started).Trim());
		}

		[Fact]
		public void Job5_ClosingWhileDownloadingIsRefused()
		{
			using var f = Open(env.Url);
			Click(f, "btnStart");
			Until(() => InBigFile(f));
			// Closing is refused with a message box while a download runs, so the form stays open.
			// The stop then lets the background run end.
			Assert.Equal("当前正在下载，请先停止后才能退出。", AnswerBox(f.Close));
			Assert.False(f.IsDisposed);
			Assert.True(f.Visible);
			Click(f, "btnStop");
			Ended(f);
		}

		[Fact]
		public void FinishRefusesFileWhoseContentDiffersFromServerMd5()
		{
			using var f = Open(env.Url);
			Click(f, "btnStart");
			Ended(f);
			// Changing a downloaded file makes its MD5 differ from the list's. Finish then refuses
			// it, marks an error and copies nothing into the program folder.
			File.WriteAllText(env.Update(env.Files[0]), "changed");
			Assert.Equal("文件" + env.Files[0] + "验证内容不一致，请重新下载", AnswerBox(() => Click(f, "btnFinish")));
			Assert.True(Status(f).isError);
			Assert.True(Visible(f, "btnResume"));
			Assert.False(Directory.Exists(env.Local(env.Name)));
		}

		[Theory]
		[InlineData(null, "", "无效文件", false, false)]
		[InlineData("x.txt", "local", "无需升级", false, false)]
		[InlineData("x.txt", "update", "下载完成", false, true)]
		[InlineData("x.txt", "error", "下载失败", true, false)]
		[InlineData("x.txt", "", "需要升级", true, false)]
		public void FileStatusRules(string name, string state, string text, bool download, bool copy)
		{
			// A file in the program folder needs neither download nor copy. A file in the update
			// folder needs only copying. IsError, or no file anywhere, needs a download. A null
			// name needs neither.
			var file = name == null ? null : env.Name + "/" + name;
			var item = new FileItem { fileName = file, datetime = "2020-01-02 03:04:05", md5 = Md5(Encoding.UTF8.GetBytes("x")), IsError = state == "error" };
			if (state == "local" || state == "update")
			{
				var path = state == "local" ? env.Local(file) : env.Update(file);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, state == "update" ? "x" : "y");
			}
			item.readStatus();
			Assert.Equal(text, item.getStatusText());
			Assert.Equal(download, item.needDownLoad());
			Assert.Equal(copy, item.needCopy());
		}

		// Answers the file list, then one file, from a local port (with or without their length); returns its address.
		static string Serve(string list, byte[] file, bool length = true)
		{
			// Port 0 takes a free port. Exactly two connections are answered, in any order: a
			// request line naming listjson.aspx gets the list and any other gets the file. Headers
			// are read up to the blank line. Connection: close lets the closed connection mark the
			// end of a body sent without Content-Length.
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			Task.Run(() =>
			{
				for (int i = 0; i < 2; i++)
				{
					using var c = tcp.AcceptTcpClient();
					var stream = c.GetStream();
					var reader = new StreamReader(stream);
					var body = reader.ReadLine().Contains("listjson.aspx") ? Encoding.UTF8.GetBytes(list) : file;
					while (reader.ReadLine() != "") { }
					var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nConnection: close\r\n" + (length ? "Content-Length: " + body.Length + "\r\n" : "") + "\r\n");
					stream.Write(head, 0, head.Length);
					stream.Write(body, 0, body.Length);
				}
				tcp.Stop();
			});
			return $"http://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}/";
		}

		static UpdateStatus Download(string url, List<string> errors)
		{
			// Only the error callback does anything. It adds to the list under a lock on that
			// list.
			var st = new UpdateStatus(m => { }, () => { }, e => { lock (errors) errors.Add(e); }, (a, b) => { }, () => { });
			st.startDownLoad(url);
			Until(() => st.status == UpdateStatus.endStatus);
			return st;
		}

		/// <summary>
		/// A one-entry JSON list with a fixed datetime and the data's MD5.
		/// </summary>
		static string List(string name, byte[] data) => $"[{{\"fileName\":\"{name}\",\"datetime\":\"2020-01-02 03:04:05\",\"md5\":\"{Md5(data)}\"}}]";

		[Fact]
		public void FileNameThatWouldLeaveUpdateFolderIsRefused()
		{
			var errors = new List<string>();
			// ../<Name>.txt would resolve to the program folder outside update, so the file is
			// refused and never written.
			var st = Download(Serve(List("../" + env.Name + ".txt", new byte[] { 1 }), new byte[] { 1 }), errors);
			Assert.True(st.isError && st.files[0].IsError);
			Assert.Contains("文件路径无效:../" + env.Name + ".txt", errors);
			Assert.False(File.Exists(env.Local(env.Name + ".txt")));
		}

		// A server that sends the list and the file without their length.
		[Fact]
		public void FileSentWithoutItsLengthIsDownloadedWhole()
		{
			var data = Encoding.UTF8.GetBytes(new string('x', 5000));
			var errors = new List<string>();
			var st = Download(Serve(List(env.Name + "/c.txt", data), data, false), errors);
			// Assert.All with Assert.Null fails on any reported error.
			Assert.All(errors, Assert.Null);
			Assert.False(st.isError);
			Assert.Equal(data, File.ReadAllBytes(env.Update(env.Name + "/c.txt")));
		}
	}
}
