/*
 * Runs the setup program's install and uninstall in a separate Mono process and inspects what they
 * leave behind. That covers the values.xml files Mono keeps for each registry key under
 * MONO_REGISTRY_PATH, the MarkInfo.ini version list, folder permissions and deleted data files.
 * The constructor builds a fresh install folder holding the program and libkernel32.so. Run starts
 * any command with the temporary HOME and registry, and Setup wraps Run for the program itself.
 * OlderClient writes a registration as an older client leaves it, before a test installs over it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Xunit;

namespace Tests.SetupScript
{
    // Runs MarkV7SetupScript.exe under Mono (on the X display the tests run under) as a user does, from a temporary install
    // folder, with HOME and Mono's machine registry (MONO_REGISTRY_PATH, where ClassesRoot is kept) in a temporary folder.
    public sealed class SetupScriptTests : IDisposable
    {
        /// <summary>
        /// The path an older client's registration holds in its "URL Protocol" value.
        /// </summary>
        const string OldClient = "/opt/mark v6/MarkFormV6.exe";
        readonly string root = Path.Combine(Path.GetTempPath(), "setupscript-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// key is the folder Mono's registry uses for the ClassesRoot key zensazomarkv6, and
        /// command is its shell/open/command subkey. ini and v7 are the paths expected inside the
        /// install folder.
        /// </summary>
        readonly string app, key, command, ini, v7;

        public SetupScriptTests()
        {
            app = Path.Combine(root, "install folder");
            key = Path.Combine(root, "registry", "ClassesRoot", "zensazomarkv6");
            command = Path.Combine(key, "shell", "open", "command");
            ini = Path.Combine(app, "MarkInfo.ini");
            v7 = Path.Combine(app, "MarkFormV7.exe");
            // The folder name contains a space, so every command line below quotes the paths.
            Directory.CreateDirectory(app);
            foreach (string file in new[] { "MarkV7SetupScript.exe", "libkernel32.so" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(app, file));
        }

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time. Two levels up from its
        /// folder is the repository root.
        /// </summary>
        static string Repo([CallerFilePath] string file = null) => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));

        // Returns standard output; a process still running after the timeout (a message box waiting) fails, or is returned as null when allowed.
        string Run(string file, string args, int seconds, bool icacls = true, bool mayHang = false)
        {
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = app };
            info.EnvironmentVariables["HOME"] = root;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
            if (icacls)
                info.EnvironmentVariables["PATH"] = Path.Combine(Repo(), "stubs", "icacls") + ":" + info.EnvironmentVariables["PATH"];
            using (var p = Process.Start(info))
            {
                // Both pipes are read asynchronously before the wait, so a child that writes a lot
                // cannot stall on a full pipe buffer.
                var output = p.StandardOutput.ReadToEndAsync();
                var error = p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(seconds * 1000))
                {
                    p.Kill();
                    Assert.True(mayHang, file + " " + args + " did not end (a message box?)");
                    return null;
                }
                // A run counts as failed on a nonzero exit code, or when its standard error
                // mentions "Exception".
                Assert.True(p.ExitCode == 0 && !error.Result.Contains("Exception"), file + " " + args + ": " + p.ExitCode + "\n" + error.Result);
                return output.Result;
            }
        }

        // Without icacls on PATH the grant fails: the run may then wait in a message box.
        string Setup(string arg, bool icacls = true) => Run("mono", $"\"{app}/MarkV7SetupScript.exe\" {arg}", icacls ? 60 : 15, icacls, !icacls);

        /// <summary>
        /// Maps each value element's name attribute to its text. The key's default value has the
        /// empty name.
        /// </summary>
        static Dictionary<string, string> Values(string dir) =>
            XDocument.Load(Path.Combine(dir, "values.xml")).Root.Elements("value").ToDictionary(v => (string)v.Attribute("name"), v => v.Value);

        void OlderClient()
        {
            Directory.CreateDirectory(key);
            new XDocument(new XElement("values", new XElement("value", new XAttribute("name", "URL Protocol"), new XAttribute("type", "string"), OldClient))).Save(Path.Combine(key, "values.xml"));
        }

        [Fact]
        public void Install_WhereNothingIsRegistered_ClaimsTheProtocolForV7()
        {
            // Group and others lose all rights first, so the 777 that stat reads afterwards shows
            // the grant made by setup.
            Run("chmod", $"-R go-rwx \"{app}\"", 10);
            Setup("");
            // An empty argument leaves the same result as "install". With nothing registered, the
            // URL Protocol value becomes "v7".
            Assert.Equal(new Dictionary<string, string> { [""] = "网络阅卷系统客户端v7", ["URL Protocol"] = "v7" }, Values(key));
            Assert.Equal("\"" + v7 + "\" \"%1\"", Values(command)[""]);
            Assert.Equal(new[] { "[MarkVersionInfo]", "v7=" + v7 }, File.ReadAllLines(ini));
            // stat -c %a prints each path's octal mode on its own line.
            Assert.Equal("777\n777\n", Run("stat", $"-c %a \"{app}\" \"{app}/libkernel32.so\"", 10));
            // Installing again: "v7" is no older client to keep.
            Setup("install");
            Assert.Equal("网络阅卷系统客户端v7", Values(key)[""]);
            Assert.Equal(new[] { "[MarkVersionInfo]", "v7=" + v7 }, File.ReadAllLines(ini));
        }

        [Fact]
        public void Install_OverAnOlderClient_KeepsItsPathAsV6()
        {
            OlderClient();
            Setup("install");
            // The older registration's path is kept as the URL Protocol value and listed as v6 in
            // the ini, while the open command now starts v7.
            Assert.Equal(new Dictionary<string, string> { [""] = "网络阅卷系统客户端v6", ["URL Protocol"] = OldClient }, Values(key));
            Assert.Equal("\"" + v7 + "\" \"%1\"", Values(command)[""]);
            Assert.Equal(new[] { "[MarkVersionInfo]", "v6=" + OldClient, "v7=" + v7 }, File.ReadAllLines(ini));
        }

        [Fact]
        public void Uninstall_AfterInstallOverAnOlderClient_PointsTheCommandBack()
        {
            OlderClient();
            Setup("install");
            Setup("uninstall");
            Assert.Equal(OldClient, Values(key)["URL Protocol"]);
            Assert.Equal("\"" + OldClient + "\" \"%1\"", Values(command)[""]);
        }

        [Fact]
        public void Uninstall_AfterFreshInstall_RemovesTheKeyAndOnlyDataDbFilesInData()
        {
            Setup("install");
            string data = Path.Combine(app, "data");
            // Only names ending in _data.db directly inside data are expected to go, including one
            // with an empty prefix. data.db, other extensions, a subfolder and the folder above
            // data are left alone.
            string[] gone = { "p1_data.db", "考试_data.db", "_data.db" }, kept = { "data.db", "p1_data.db.bak", "p1_data.txt", "sub/p2_data.db", "../p3_data.db" };
            Directory.CreateDirectory(Path.Combine(data, "sub"));
            foreach (string name in gone.Concat(kept))
                File.WriteAllText(Path.Combine(data, name), name);
            Setup("uninstall");
            Assert.False(Directory.Exists(key));
            // Comparing kept with its surviving subset shows, on failure, which kept file
            // vanished.
            Assert.Equal(kept, kept.Where(name => File.Exists(Path.Combine(data, name))));
            Assert.DoesNotContain(gone, name => File.Exists(Path.Combine(data, name)));
        }

        [Fact]
        public void Install_WhenTheGrantCannotRun_ShowsTheProgramsErrorBox()
        {
            // Without the grant command the program is killed after 15 seconds and Setup returns
            // null.
            Assert.Null(Setup("install", icacls: false));
            // The registration ran before the grant.
            Assert.Equal("\"" + v7 + "\" \"%1\"", Values(command)[""]);
            Assert.Equal(new[] { "[MarkVersionInfo]", "v7=" + v7 }, File.ReadAllLines(ini));
        }
    }
}
