/*
 * Downloads a URL into memory and computes MD5 hashes as lowercase hex strings. FileDownload
 * reports progress through a callback that can cancel the download. It turns cancellation and any
 * exception into an error ReturnRet instead of throwing. Both hash helpers return null on failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MarkBase.Result;

namespace SysUp
{
	public static class NetBase
	{
		/// <summary>
		/// 界面取得文件
		/// </summary>
		/// <param name="address">文件地址</param>
		/// <param name="progress">处理事件</param>
		/// <returns></returns>
		internal static ReturnRet<byte[]> FileDownload(string address, Func<long, long, bool> progress = null)
		{
			HttpWebRequest request = null;
			Stream stream = null;
			int count = 0;
			try
			{
				// Backslashes become slashes so a path-style address still forms a valid Uri.
				request = (HttpWebRequest)WebRequest.Create(new Uri(address.Replace("\\", "/")));
				request.Method = "GET";
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				stream = response.GetResponseStream();
				int len = 2048;
				// ContentLength is -1 when the server does not send a length.
				long fileSize = response.ContentLength;
				int readSize;
				MemoryStream content = new MemoryStream();
				byte[] buffer = new byte[len];
				readSize = stream.Read(buffer, 0, len);

				while (readSize > 0)
				{
					// A 10 ms pause per 2048-byte chunk limits throughput to at most about 200
					// KB/s.
					Thread.Sleep(10);
					content.Write(buffer, 0, readSize);

					count += readSize;
					readSize = stream.Read(buffer, 0, len);
					if (progress != null)
						if (!progress.Invoke(Math.Max(fileSize, count), count))
						{
							// A callback returning false stops the read, and the partial content
							// is discarded as a code-1 result.
							return new ReturnRet<byte[]>("下载已取消");
						}
				}
				return new ReturnRet<byte[]>(content.ToArray());
			}
			catch (Exception ex)
			{
				return new ReturnRet<byte[]>(ex.Message);
			}
			finally
			{
				// The stream is closed and the request aborted on every path, including
				// cancellation and exceptions.
				if (stream != null)
					stream.Close();
				if (request != null)
					request.Abort();
			}
		}

		internal static string GetMD5HashFromFile(string fileName)
		{
			try
			{
				// A missing file gives null, as does any read error in the catch below.
				if (!File.Exists(fileName))
				{
					return null;
				}
				FileStream file = new FileStream(fileName, FileMode.Open);
				MD5 md5 = new MD5CryptoServiceProvider();
				byte[] retVal = md5.ComputeHash(file);
				file.Close();
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < retVal.Length; i++)
				{
					// Each of the 16 hash bytes becomes two lowercase hex digits, giving a
					// 32-character string.
					sb.Append(retVal[i].ToString("x2"));
				}
				return sb.ToString();
			}
			catch (Exception)
			{
				return null;
			}
		}
		/// <summary>
		/// Uses the same format as GetMD5HashFromFile, so an in-memory download's hash can be
		/// compared with a file's hash.
		/// </summary>
		internal static string GetMD5Hash(byte[] bytes)
		{
			try
			{
				MD5 md5 = new MD5CryptoServiceProvider();
				byte[] retVal = md5.ComputeHash(bytes);
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < retVal.Length; i++)
				{
					sb.Append(retVal[i].ToString("x2"));
				}
				return sb.ToString();
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
