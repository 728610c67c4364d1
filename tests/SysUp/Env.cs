/*
 * Shared fixture for the SysUp tests. It writes the files to be served under a temporary root and
 * starts a Python update server on a free local port. It also replaces sysupdate.ini and writes a
 * start script beside the program so FormUpdate finds them. Reset removes what a test downloaded
 * or copied for this Name. Dispose stops the server and restores the ini that was there before, or
 * deletes it. Get, Until and AnswerBox let tests read private fields, wait while pumping messages
 * and close message boxes.
 */
extern alias SysUp;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests.SysUp
{
	// The update server stand-in on 127.0.0.1 serving <Name>/a.txt, <Name>/big.bin, <Name>/sub/b.txt, and sysupdate.ini.
	// SysUp reads and writes below Application.StartupPath; under `dotnet test` with Mono that is the test host's
	// folder (argv[0], e.g. .../sdk/<version>/TestHostNetFramework), so all files there carry a unique Name and are removed.
	public sealed class Env : IDisposable
	{
		/// <summary>
		/// Read once, when the class is first used; every path built on Start lies in the shared
		/// program folder.
		/// </summary>
		public static readonly string Start = Application.StartupPath;
		/// <summary>
		/// IniUrl is the address written to the ini. Param holds a space and non-ASCII text and
		/// comes back through the start script.
		/// </summary>
		public const string IniUrl = "http://127.0.0.1:1/", Param = "-x 参数";
		/// <summary>
		/// The size of big.bin, large enough for tests to catch its progress part-way through.
		/// </summary>
		public const int Big = 300000;
		public readonly string Name = "sysup-test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		public readonly string Root = Path.Combine(Path.GetTempPath(), "sysup-" + Guid.NewGuid().ToString("N"));
		public readonly string[] Files;
		public readonly string Url, Started;
		readonly Process server;
		readonly string ini = Path.Combine(Start, "sysupdate.ini"), exe = Path.Combine(Start, "sysup-started.sh");
		readonly byte[] iniBefore;

		public Env()
		{
			// xunit shadow-copies SysUp.exe; Mono looks for libkernel32.so beside the copy.
			var exeDir = Path.GetDirectoryName(typeof(SysUp::SysUp.FormUpdate).Assembly.Location);
			// CodeBase gives the assembly's location before shadow copying, which is where
			// libkernel32.so sits.
			var so = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SysUp::SysUp.FormUpdate).Assembly.CodeBase).LocalPath), "libkernel32.so");
			if (!File.Exists(Path.Combine(exeDir, "libkernel32.so")))
				File.Copy(so, Path.Combine(exeDir, "libkernel32.so"));
			Files = new[] { Name + "/a.txt", Name + "/big.bin", Name + "/sub/b.txt" };
			var big = new byte[Big];
			// A fixed seed gives the same bytes on every run.
			new Random(1).NextBytes(big);
			Directory.CreateDirectory(Served(Name + "/sub"));
			File.WriteAllText(Served(Files[0]), "hello");
			File.WriteAllBytes(Served(Files[1]), big);
			File.WriteAllText(Served(Files[2]), "世界");
			if (File.Exists(ini))
				iniBefore = File.ReadAllBytes(ini);
			File.WriteAllText(ini, $"[UpdateSet]\nSysName=升级测试\nexe=sysup-started.sh\nparam={Param}\n[updateUrl]\n中心服务器={IniUrl}\n");
			// The start script writes its arguments to the file named by SYSUP_STARTED. That
			// variable is set below in this process, so programs started from here inherit it.
			File.WriteAllText(exe, "#!/bin/sh\necho \"$@\" > \"$SYSUP_STARTED\"\n");
			Process.Start("chmod", $"+x \"{exe}\"").WaitForExit();
			Environment.SetEnvironmentVariable("SYSUP_STARTED", Started = Path.Combine(Root, "started.txt"));
			// Port 0 lets the server take a free port. The fourth space-separated word of its
			// first output line is taken as the base address.
			var psi = new ProcessStartInfo("python3", $"\"{Repo()}/stubs/update-server/update_server.py\" \"{Root}/srv\" http://127.0.0.1:0/")
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			server = Process.Start(psi);
			// Standard error is drained so the server never blocks on a full pipe.
			server.ErrorDataReceived += (s, e) => { };
			server.BeginErrorReadLine();
			Url = server.StandardOutput.ReadLine().Split(' ')[3];
		}

		static string Repo([CallerFilePath] string f = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(f), "..", ".."));
		public string Served(string file) => Path.Combine(Root, "srv", file);
		public string Local(string file) => Path.Combine(Start, file);
		public string Update(string file) => Path.Combine(Start, "update", file);

		public void Reset()
		{
			foreach (var d in new[] { Local(Name), Update(Name) })
				if (Directory.Exists(d))
					Directory.Delete(d, true);
			File.Delete(Local(Name + ".txt"));
			File.Delete(Started);
		}

		public void Dispose()
		{
			server.Kill();
			Reset();
			// The update folder itself is removed only when it is empty.
			if (Directory.Exists(Update("")) && Directory.GetFileSystemEntries(Update("")).Length == 0)
				Directory.Delete(Update(""));
			Directory.Delete(Root, true);
			File.Delete(exe);
			if (iniBefore == null)
				File.Delete(ini);
			else
				File.WriteAllBytes(ini, iniBefore);
		}

		public static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

		// Pumps this thread's window messages until the condition holds.
		public static void Until(Func<bool> condition, int ms = 30000)
		{
			var sw = Stopwatch.StartNew();
			while (!condition() && sw.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			// The condition is checked once more after the timeout, so a condition that never held
			// fails the test.
			Assert.True(condition());
		}

		// Runs the action, closes the message box it shows and returns the box's text.
		public static string AnswerBox(Action action)
		{
			string text = null;
			// The WinForms timer ticks through this thread's message loop, so it fires while the
			// action's modal message box waits. It reads the text of Mono's MessageBoxForm from
			// its private field, then closes the box.
			using var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms)
					if (f.GetType().Name == "MessageBoxForm")
					{
						text = Get<string>(f, "msgbox_text");
						timer.Stop();
						f.Close();
						break;
					}
			};
			timer.Start();
			action();
			return text;
		}
	}
}
