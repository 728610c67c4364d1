/*
 * Runs an update download: it fetches a JSON file list from a server root, then saves each file
 * that needs downloading into an "update" folder under the application's startup path, reporting
 * through callbacks supplied by the caller. startDownLoad normalizes the URL, resets the flags and
 * starts a background task that loads or reloads the list and then downloads, moving status from
 * none to down to end. The status, isError and stoping fields are shared between the caller and
 * that task. stopDownload sets stoping, which both the download loop and the progress callback
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SysUp
{
    internal class UpdateStatus
    {
        /// <summary>
        /// The three values status takes, in the order a run passes through them.
        /// </summary>
        internal const int noneStatus = 0, downStatus = 1, endStatus = 2;
        internal int status = noneStatus;
        internal bool isError = false;

        private Action<string> showMessage;
        private Action showControl;
        private Action<string> showError;
        private Action<int, int> showProgress;
        /// <summary>
        /// Read after each file by the download loop and, during a transfer, by
        /// showDownloadProgress.
        /// </summary>
        internal bool stoping = false;
        private string rootUrl;
        private Action showFiles;                      //显示列表内容
        internal FileModes files = new FileModes();

        internal UpdateStatus(Action<string> showMessage,Action showControl,Action<string> showError
            ,Action<int,int> showProgress,Action showFiles)
        {
            this.showMessage = showMessage;
            this.showControl = showControl;
            this.showError = showError;
            this.showProgress = showProgress;
            this.showFiles = showFiles;
        }
        internal void init()
        {
            status = noneStatus;
            isError = false;
            stoping = false;
            showError.Invoke(null);
            files.init();
            this.showMessage.Invoke("");
            showFiles.Invoke();
        }
        internal void startDownLoad(string url)
        {
            rootUrl = url.Replace("\\","/");
            if (!rootUrl.EndsWith("/"))
            {
                rootUrl += "/";
            }
            status = downStatus;
            isError = false;
            stoping = false;
            showError.Invoke(null);
            // Not awaited: this method returns at once while the work continues on a thread-pool
            // thread, so the callbacks are invoked off the calling thread.
            DownloadFileAsync();
        }
        internal void DownLoadError(string msg)
        {
            isError = true;
            showError.Invoke(msg);
            
        }
        internal void stopDownload()
        {
            isError = true;
            stoping = true;
            showMessage("用户停止下载");
        }
        private async Task DownloadFileAsync()
        {
            await Task.Run(() =>
            {
                try
                {
                    // The first run fetches the list from the server; later runs call files.reload
                    // instead of fetching it again.
                    if (!files.loaded)
                    {
                        loadFileList();
                    }
                    else
                    {
                        files.reload();
                    }
                    // Downloading happens only when the list counts as loaded; a failed list
                    // request returns before addFiles is called.
                    if(files.loaded)
                    {
                        download();
                    }
                    
                }
                catch (Exception ex)
                {
                    showError(ex.Message);
                    isError = true;
                }
                // endStatus marks the run as finished whether it succeeded, failed or was stopped;
                // the caller reads isError to tell these apart.
                status = endStatus;
                showControl();
            }
                );
        }
        private void loadFileList()
        {
            showMessage("开始下载文件列表...");
            try
            {
                var ret = NetBase.FileDownload(rootUrl + "listjson.aspx", null);
                if (ret.isError())
                {
                    isError = true;
                    showError("下载列表失败:" + ret.Message);
                    showMessage("下载列表失败:" + ret.Message);
                    return;
                }
                // The response body is read as UTF-8 JSON holding an array of FileItem.
                var serverFiles = JsonSerializer.Deserialize<List<FileItem>>(Encoding.UTF8.GetString(ret.Data));
                files.addFiles(serverFiles);
                showFiles();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
                isError = true;
            }
            showMessage("下载文件列表完成");
        }
        private void download()
        {
            // files.Count is read again on each pass, and the index is used for the "i+1/Count"
            // progress text.
            for(int i=0;i<files.Count;i++)
            {
                var item = files[i];
                if(item.needDownLoad())
                {
                    //下载
                    try
                    {
                        showMessage($"下载进度：{i+1}/{files.Count},当前正在下载:{item.fileName} ...");
                        var ret = NetBase.FileDownload(rootUrl + item.fileName + ".aspx", showDownloadProgress);

                        if (ret.isError())
                        {
                            isError = true;
                            item.IsError = true;
                            showError("下载" + item.fileName + "失败:" + ret.Message);
                            showMessage("下载" + item.fileName + "失败:" + ret.Message);
                        }
                        else
                        {
                            string baseDir = Path.GetFullPath(Path.Combine(Application.StartupPath, "update"));
                            string file = Path.GetFullPath(Path.Combine(baseDir, item.fileName));
                            // The trailing separator keeps a sibling folder such as "update2" from
                            // passing the prefix test for "update". A name like "..\x.dll"
                            // resolves outside the folder and throws, and the catch below marks
                            // that item as an error.
                            string basePrefix = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                            if (!file.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new InvalidOperationException("文件路径无效:" + item.fileName);
                            }
                            var dir = Path.GetDirectoryName(file);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            File.WriteAllBytes(file, ret.Data);
                            // Stores the hash of the bytes just written for this item.
                            item.Md5Temp = NetBase.GetMD5Hash(ret.Data);
                        }


                    }
                    catch (Exception ex)
                    {
                        showError(ex.Message);
                        isError = true;
                        item.IsError = true;
                    }
                    // Called after every attempted file, whether it succeeded or failed.
                    showControl();
                    // The stop flag is checked only after a file attempt, so the file in progress
                    // finishes or is cut off by the progress callback first.
                    if(stoping)
                    {
                        break;
                    }
                }
            }

            
        }
        /// <summary>
        /// Passes the sizes to showProgress as (current, total), the reverse of its own parameter
        /// order. Returning false once a stop is requested is what this callback gives back to
        /// FileDownload.
        /// </summary>
        private bool showDownloadProgress(long all,long current)
        {
            showProgress((int)current, (int)all);
            return !stoping;
        }
    }
}
