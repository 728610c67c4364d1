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
		/// <param name="process">处理事件</param>
		/// <returns></returns>
		internal static ReturnRet<byte[]> FileDownload(string address, Func<long, long, bool> process = null)
		{
			HttpWebRequest request = null;
			Stream stream = null;
			int count = 0;
			try
			{
				request = (HttpWebRequest)WebRequest.Create(new Uri(address.Replace("\\", "/")));
				request.Method = "GET";
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				stream = response.GetResponseStream();
				int len = 2048;
				long fileSize = response.ContentLength;
				int readSize;
				MemoryStream ret = new MemoryStream();
				byte[] buffer = new byte[len];
				readSize = stream.Read(buffer, 0, len);

				while (readSize > 0)
				{
					Thread.Sleep(10);
					ret.Write(buffer, 0, readSize);

					count += readSize;
					readSize = stream.Read(buffer, 0, len);
					if (process != null)
						if (!process.Invoke(Math.Max(fileSize, count), count))
						{
							return new ReturnRet<byte[]>("下载已取消");
						}
				}
				return new ReturnRet<byte[]>(ret.ToArray());
			}
			catch (Exception ex)
			{
				return new ReturnRet<byte[]>(ex.Message);
			}
			finally
			{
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
					sb.Append(retVal[i].ToString("x2"));
				}
				return sb.ToString();
			}
			catch (Exception)
			{
				return null;
			}
		}
		internal static string GetMD5HashFromFile(byte[] bs)
		{
			try
			{
				MD5 md5 = new MD5CryptoServiceProvider();
				byte[] retVal = md5.ComputeHash(bs);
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
