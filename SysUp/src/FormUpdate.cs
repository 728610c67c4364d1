/*
 * Runs the updater window. It reads the program name and server address from sysupdate.ini, hands
 * the address to UpdateStatus to download, and shows progress, file states and errors through
 * callbacks. Each callback marshals itself onto the UI thread when called from elsewhere.
 * showControl derives every panel and button state from UpdateStatus, so each button handler
 * changes that state and then calls showControl. Finishing re-verifies hashes, moves newer files
 * into place, starts the configured program, and leaves a batch script to replace this program's
 * own files after it exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace SysUp
{
	public partial class FormUpdate : Form
	{
		public FormUpdate()
		{
			InitializeComponent();
			this.dataGridView1.AutoGenerateColumns = false;
			this.updateStatus = new UpdateStatus(showMessage, showControl, showError, showProgress, showFiles);
			// The window starts collapsed to the picture's height, which hides the message box
			// below it until showControl expands the window.
			this.Height = pic.Top + pic.Height + 10;
		}

		[DllImport("kernel32")]//返回取得字符串缓冲区的长度
		private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

		private UpdateStatus updateStatus = null;

		/// <summary>
		/// Reads through the Win32 profile API; a missing key yields "", and a value is cut to at
		/// most 1023 characters by the 1024-character buffer.
		/// </summary>
		private string ReadIniValue(string section, string key)
		{
			StringBuilder temp = new StringBuilder(1024);
			var path = Path.Combine(Application.StartupPath, "sysupdate.ini");
			GetPrivateProfileString(section, key, "", temp, 1024, path);
			return temp.ToString();
		}
		private void FormUpdate_Load(object sender, EventArgs e)
		{
			pic_DoubleClick(null, null);
			pnlStep1.Top = pnlStep2.Top = pic.Top + 5;
			pnlStep1.Left = pnlStep2.Left = pic.Left + pic.Width + 10;
			this.txtMessage.Top = pic.Top + pic.Height + 10;
			// Stop and Resume share one spot, because showControl shows Stop only in downStatus
			// and Resume only outside it.
			this.btnResume.Left = this.btnStop.Left;
			this.showControl();
			this.showMessage("");
			this.Text = this.ReadIniValue("UpdateSet", "SysName");
			this.txtUrl.Text = this.ReadIniValue("updateUrl", "中心服务器");
		}
		/// <summary>
		/// 开始升级
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnStart_Click(object sender, EventArgs e)
		{
			this.updateStatus.startDownLoad(this.txtUrl.Text);
			this.showControl();
		}
		private void btnPre_Click(object sender, EventArgs e)
		{
			this.updateStatus.init();
			this.showControl();
		}
		private void btnStop_Click(object sender, EventArgs e)
		{
			this.updateStatus.stopDownload();
			this.showControl();
		}

		private void btnResume_Click(object sender, EventArgs e)
		{
			this.updateStatus.startDownLoad(this.txtUrl.Text);
			this.showControl();
		}

		private void btnFinish_Click(object sender, EventArgs e)
		{
			// Hashes are recomputed from disk, so the check reflects the update folder as it is
			// now.
			this.updateStatus.files.reload();
			foreach (var fileItem in this.updateStatus.files)
			{
				// One mismatch aborts before any file is copied, so no partial set is installed.
				if (fileItem.needDownLoad())
				{
					this.updateStatus.isError = true;
					this.showMessage("文件" + fileItem.fileName + "验证内容不一致");
					this.showError("文件" + fileItem.fileName + "验证内容不一致");
					this.showControl();
					MessageBox.Show(this, "文件" + fileItem.fileName + "验证内容不一致，请重新下载");
					return;
				}
			}
			bool delExit = false;
			StringBuilder sb = new StringBuilder();
			// The ping gives about a one-second pause, so this process can exit before the script
			// overwrites its own exe or dll.
			sb.AppendLine("ping -n 2 -w 500 0.0.0.1>nul");
			foreach (var fileItem in this.updateStatus.files)
			{
				if (fileItem.needCopy())
				{
					//修改文件时间为数据库时间
					DateTime serverTime = DateTime.ParseExact(fileItem.datetime, "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
					var downloadedPath = Path.Combine(Application.StartupPath, "update", fileItem.fileName);
					var targetPath = Path.Combine(Application.StartupPath, fileItem.fileName);
					// A name such as "..\x.dll" resolves outside the program folder, and that file
					// is skipped.
					if (!IsInsideFolder(Path.Combine(Application.StartupPath, "update"), downloadedPath) || !IsInsideFolder(Application.StartupPath, targetPath))
					{
						continue;
					}

					var thisName = GetType().Assembly.Location;
					thisName = Path.GetFileNameWithoutExtension(thisName);
					// The running program's own exe or dll cannot be overwritten while in use, so
					// these files are left for the batch script.
					if ((thisName + ".exe").Equals(fileItem.fileName, StringComparison.CurrentCultureIgnoreCase)
						|| (thisName + ".dll").Equals(fileItem.fileName, StringComparison.CurrentCultureIgnoreCase))
					{
						delExit = true;
						sb.AppendLine("copy \"" + downloadedPath + "\" \"" + targetPath + "\"");
						sb.AppendLine("del \"" + downloadedPath + "\"");
						// The time is set on the downloaded copy because the batch "copy" keeps
						// the source's modification time.
						File.SetLastWriteTime(downloadedPath, serverTime);
					}
					else
					{
						string dir = Path.GetDirectoryName(targetPath);
						if (!Directory.Exists(dir))
						{
							Directory.CreateDirectory(dir);
						}
						File.Copy(downloadedPath, targetPath, true);
						// Stamping the server time makes a later readStatus see the file as not
						// newer, so it then reads as "no upgrade needed".
						File.SetLastWriteTime(targetPath, serverTime);
						File.Delete(downloadedPath);
					}
				}
			}
			var exe = this.ReadIniValue("UpdateSet", "exe");
			var param = this.ReadIniValue("UpdateSet", "param");
			try
			{
				// A failure to start the configured program is ignored, so the update still
				// completes.
				Process.Start(Path.Combine(Application.StartupPath, exe), param);
			}
			catch
			{
			}
			// ExitThread only ends the message loop once this handler returns, so the batch is
			// still written and started below.
			Application.ExitThread();
			if (delExit)
			{
				var bat = Path.Combine(Application.StartupPath, "update.bat");
				// The script deletes itself as its last step.
				sb.AppendLine("del update.bat");
				File.WriteAllText(bat, sb.ToString());
				var batchProcess = new Process();
				batchProcess.StartInfo = new ProcessStartInfo();
				batchProcess.StartInfo.FileName = bat;
				batchProcess.StartInfo.CreateNoWindow = true;
				batchProcess.Start();
			}



		}
		/// <summary>
		/// Returns whether path resolves inside baseDir, ignoring case. The trailing separator
		/// stops a base "app" from matching a sibling "app2".
		/// </summary>
		private static bool IsInsideFolder(string baseDir, string path)
		{
			var root = Path.GetFullPath(baseDir);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
		private void showControl()
		{
			if (this.InvokeRequired)
			{
				Action ac = this.showControl;
				this.Invoke(ac);
				return;
			}
			// Step 1 shows only in noneStatus; in endStatus with an error, both Back and Resume
			// appear.
			this.pnlStep1.Visible = updateStatus.status == UpdateStatus.noneStatus;
			this.pnlStep2.Visible = updateStatus.status != UpdateStatus.noneStatus;
			this.btnPre.Visible = updateStatus.status == UpdateStatus.endStatus && updateStatus.isError;
			this.btnFinish.Visible = updateStatus.status == UpdateStatus.endStatus && !updateStatus.isError;
			this.btnStop.Visible = updateStatus.status == UpdateStatus.downStatus;
			this.btnStop.Enabled = updateStatus.status == UpdateStatus.downStatus && !updateStatus.stoping;
			this.btnResume.Visible = updateStatus.status != UpdateStatus.downStatus && updateStatus.isError;
			// The window is resized only when the message box visibility actually changes, to fit
			// or drop the box.
			if (this.txtMessage.Visible != (updateStatus.isError && updateStatus.status != UpdateStatus.noneStatus))
			{
				this.txtMessage.Visible = updateStatus.isError && updateStatus.status != UpdateStatus.noneStatus;
				Size size = this.ClientSize;
				size.Height = this.txtMessage.Visible ? this.txtMessage.Top + this.txtMessage.Height + 10 : this.pic.Top + this.pic.Height + 10;
				this.ClientSize = size;
			}
			//动态更改列需要这个刷新一下
			this.dataGridView1.Invalidate();
		}

		private void showFiles()
		{
			if (this.InvokeRequired)
			{
				Action ac = this.showFiles;
				this.Invoke(ac);
				return;
			}
			// A new list is bound on each call, so assigning DataSource is always a real change;
			// until loaded it binds an empty list.
			List<FileItem> files = new List<FileItem>();
			if (updateStatus.files.loaded)
			{
				files.AddRange(updateStatus.files);
			}
			this.dataGridView1.DataSource = files;

		}
		private void showProgress(int current, int all)
		{
			if (this.InvokeRequired)
			{
				Action<int, int> ac = this.showProgress;
				this.Invoke(ac, current, all);
				return;
			}
			// Maximum is raised before Value is set, because ProgressBar rejects a Value above
			// Maximum.
			if (this.bar.Maximum != all)
			{
				this.bar.Maximum = all;
			}
			this.bar.Value = current;
		}
		/// <summary>
		/// 文件下载错误
		/// </summary>
		/// <param name="msg"></param>
		private void showError(string msg)
		{
			if (this.InvokeRequired)
			{
				Action<string> ac = this.showError;
				this.Invoke(ac, msg);
				return;
			}
			// A null message clears the error box; any other message is appended as a new line.
			if (msg == null)
			{
				this.txtMessage.Clear();
			}
			else
			{
				this.txtMessage.AppendText(msg + "\r\n");
			}
		}

		/// <summary>
		/// 步骤信息
		/// </summary>
		/// <param name="msg"></param>
		private void showMessage(string msg)
		{
			if (this.InvokeRequired)
			{
				Action<string> ac = this.showMessage;
				this.Invoke(ac, msg);
				return;
			}
			this.lblMessage.Text = msg;
		}
		/// <summary>
		/// 退出事件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FormUpdate_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing is refused while downloading; a stopped or finished download can close.
			if (this.updateStatus.status == UpdateStatus.downStatus)
			{
				MessageBox.Show(this, "当前正在下载，请先停止后才能退出。");
				e.Cancel = true;
			}
		}
		/// <summary>
		/// 服务器地址秘密控制
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pic_DoubleClick(object sender, EventArgs e)
		{
			this.lblUrl.Visible = this.txtUrl.Visible = !this.txtUrl.Visible;
			// The suffix is appended only once, however many times the box is shown.
			if (this.txtUrl.Visible && !this.txtUrl.Text.EndsWith("caltevel"))
			{
				this.txtUrl.Text = this.txtUrl.Text + "caltevel";
			}
		}
	}
}
