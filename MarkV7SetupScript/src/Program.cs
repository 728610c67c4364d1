/*
 * A setup helper whose mode comes from the first argument. No argument or "install" registers the
 * protocol and sets access on the install folder. Any other value unregisters the protocol and
 * removes data files.
 */
using System;
using System.Windows.Forms;

namespace MarkV7SetupScript
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Empty arguments count as install, so running it without switches registers.
                if (args == null || args.Length == 0 || args[0] == "install")
                {

                    MarkVersions.GetVersions();
                    MarkFormV7.Function.StartFunction.SetAccess("Users", Application.StartupPath);
                }
                else
                {
                    MarkVersions.UnloadVersions();
                    MarkVersions.DeleteAllFiles();
                }

            }
            catch (Exception error)
            {
                // Only the stack trace is shown, not the error message.
                MessageBox.Show(error.StackTrace);
            }
        }
    }
}
