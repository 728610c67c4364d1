/*
 * Registers a custom URL protocol under HKEY_CLASSES_ROOT so links open MarkFormV7.exe, and
 * reverses that on uninstall. GetVersions and UnloadVersions share the "URL Protocol" value as
 * state. "v7" means this installer set the key up. Any other value is kept as an earlier client's
 * path and recorded in MarkInfo.ini. DeleteAllFiles clears database files from a data folder
 * beside the executable.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;

namespace MarkV7SetupScript
{
    class MarkVersions
    {
        //写入ini文件 WritePrivateProfileString

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filepath); 
          
        public static void GetVersions()
        {
            try
            {
                string v7Path = Path.Combine(Application.StartupPath, "MarkFormV7.exe");
                string markKeyPath = "ZensazoMarkv6\\";
                string iniPath = Path.Combine(Application.StartupPath, "MarkInfo.ini");
   
                // Opened writable because values are set on it below; CreateSubKey covers a
                // machine where the key does not exist yet.
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(markKeyPath,true);
                if (key == null)
                {
                    key = Registry.ClassesRoot.CreateSubKey(markKeyPath,true);
                }
                object urlProtocol = key.GetValue("URL Protocol");
                // A non-null value other than "v7" is left untouched so UnloadVersions can later
                // use it as the v6 executable path; null or "v7" both end up as "v7".
                if (urlProtocol != null && urlProtocol.ToString() != "v7")
                {
                    key.SetValue("", "网络阅卷系统客户端v6");
                    WritePrivateProfileString("MarkVersionInfo", "v6", urlProtocol.ToString(), iniPath);
                }
                else
                {
                    key.SetValue("", "网络阅卷系统客户端v7");
                    key.SetValue("URL Protocol", "v7");
                }

                markKeyPath = "ZensazoMarkv6\\shell\\open\\command\\";
                key = Registry.ClassesRoot.OpenSubKey(markKeyPath,true);
                if (key == null)
                {
                    key = Registry.ClassesRoot.CreateSubKey(markKeyPath,true);
                }
                // The quoted exe path plus "%1" makes Windows pass the clicked link as the first
                // argument.
                key.SetValue("", "\"" + v7Path + "\" \"%1\"", RegistryValueKind.String);
                WritePrivateProfileString("MarkVersionInfo", "v7", v7Path, iniPath);
            }
            catch (Exception error)
            {
                // Errors are only reported in a message box; registry values already written stay
                // as they are.
                MessageBox.Show(error.Message);
            }
        }

        public static void UnloadVersions()
        {
            try
            {
                string markKeyPath = "ZensazoMarkv6\\";
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(markKeyPath);
                if (key != null)
                {
                    object urlProtocol = key.GetValue("URL Protocol");
                    if (urlProtocol != null)
                    {
                        // Only a stored earlier-client path restores the open command; the key
                        // itself is kept.
                        if (urlProtocol.ToString() != "v7")
                        {
                            string v6Path = urlProtocol.ToString();

                            markKeyPath = "ZensazoMarkv6\\shell\\open\\command\\";
                            key = Registry.ClassesRoot.OpenSubKey(markKeyPath,true);
                            if (key != null)
                            {
                                key.SetValue("", "\"" + v6Path + "\" \"%1\"", RegistryValueKind.String);
                            }
                        }
                        else
                        {
                            // A "v7" value means the key was set up here, so the whole tree,
                            // including shell\open\command, is removed.
                            Registry.ClassesRoot.DeleteSubKeyTree("ZensazoMarkv6\\");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            
        }

        public static void DeleteAllFiles()
        {
            string strPath = Application.StartupPath;
            // Rejects drive roots such as "C:\" (length 3); trimming a trailing separator and then
            // the ":" check also catch forms like "C:/".
            if (strPath == null || strPath.Length <= 3)
            {
                return;
            }
            if (strPath.EndsWith(@"/") || strPath.EndsWith(@"\"))
            {
                strPath = strPath.Substring(0, strPath.Length - 1);

            }
            if (strPath.EndsWith(":"))
            {
                return;
            }
            string dataPath = Path.Combine(strPath, "data");
            DeleteDirectoryContents(dataPath);
        }

        private static void DeleteDirectoryContents(string dirPath)
        {
            if (Directory.Exists(dirPath))
            {
                // Only top-level files matching *_data.db are removed; subfolders and other files
                // stay, and a failed delete is skipped so the remaining files are still tried.
                string[] dataFiles = Directory.GetFiles(dirPath, "*_data.db");
                foreach (string file in dataFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

    }
}
