/*
 * Tracks each file offered by the update server and decides, from its server timestamp and hash,
 * what the updater should do with it. readStatus must run before the status methods. It fills in
 * the hash of the downloaded copy and whether the server time is newer than the local file.
 * getStatusText, needDownLoad and needCopy then read those values. FileModes holds the items and
 * runs readStatus on each one as it is added or reloaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace SysUp
{
	class FileItem
	{
		/// <summary>
		/// Path relative to the program folder; readStatus strips a leading "/" so Path.Combine
		/// does not treat it as rooted.
		/// </summary>
		private string _fileName;
		private string _datetime;
		/// <summary>
		/// Server hash, compared with ordinal == against NetBase's lowercase hex output, so it
		/// matches only when written in lowercase hex.
		/// </summary>
		private string _md5;
		/// <summary>
		/// Hash of the copy in the "update" folder, or null when that copy is missing or
		/// unreadable.
		/// </summary>
		private string _md5Temp;
		private bool _isError;
		private bool _isNewer;

		public string fileName
		{
			get
			{
				return _fileName;
			}

			set
			{
				_fileName = value;
			}
		}

		public string datetime
		{
			get
			{
				return _datetime;
			}

			set
			{
				_datetime = value;
			}
		}

		public string md5
		{
			get
			{
				return _md5;
			}

			set
			{
				_md5 = value;
			}
		}

		public bool IsError
		{
			get
			{
				return _isError;
			}

			set
			{
				_isError = value;
			}
		}

		public string Md5Temp
		{
			get
			{
				return _md5Temp;
			}

			set
			{
				_md5Temp = value;
			}
		}

		/// <summary>
		/// Refreshes the derived state; it is called again whenever files on disk may have changed.
		/// </summary>
		internal void readStatus()
		{
			if (_fileName == null)
			{
				return;
			}
			if (_fileName.StartsWith("/"))
			{
				_fileName = _fileName.Substring(1);
			}
			string localPath = Path.Combine(Application.StartupPath, _fileName);
			FileInfo fileInfo = new FileInfo(localPath);
			string downloadedPath = Path.Combine(Application.StartupPath, "update", _fileName);
			this._md5Temp = NetBase.GetMD5HashFromFile(downloadedPath);
			// ParseExact throws if datetime is null or not in exactly this form, and the exception
			// reaches the caller.
			DateTime dateTime = DateTime.ParseExact(this.datetime, "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
			// FileInfo reports a fixed, very early time for a file that does not exist, so a file
			// that is not yet installed locally always counts as newer.
			this._isNewer = dateTime > fileInfo.LastWriteTime;
		}

		/// <summary>
		/// Checks run in order, so a file whose hashes match shows "download complete" even when
		/// IsError is still set.
		/// </summary>
		internal string getStatusText()
		{
			if (this._fileName == null)
			{
				return "无效文件";
			}
			if (!this._isNewer)
			{
				return "无需升级";
			}
			if (this._md5 == this._md5Temp)
			{
				return "下载完成";
			}
			if (this._isError)
			{
				return "下载失败";
			}
			return "需要升级";
		}
		/// <summary>
		/// For a valid, newer file this is the opposite of needCopy: a hash mismatch means it must
		/// be fetched again.
		/// </summary>
		internal bool needDownLoad()
		{
			if (this._fileName == null)
			{
				return false;
			}
			if (!this._isNewer)
			{
				return false;
			}
			if (this._md5 == this._md5Temp)
			{
				return false;
			}
			return true;
		}
		internal bool needCopy()
		{
			if (this._fileName == null)
			{
				return false;
			}
			if (!this._isNewer)
			{
				return false;
			}
			if (this._md5 != this._md5Temp)
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// The item list shared with the form; loaded tells showFiles whether the list holds a real
	/// file list yet.
	/// </summary>
	class FileModes : List<FileItem>
	{
		internal bool loaded = false;
		internal void reload()
		{
			foreach (FileItem item in this)
			{
				item.readStatus();
			}
		}
		internal void init()
		{
			this.Clear();
			this.loaded = false;
		}
		internal void addFiles(List<FileItem> files)
		{
			this.Clear();
			foreach (var file in files)
			{
				file.readStatus();
				this.Add(file);
			}
			this.loaded = true;
		}
	}

}
