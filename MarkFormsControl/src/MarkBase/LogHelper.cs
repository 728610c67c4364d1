using System;
using System.IO;

namespace MarkBase;

public static class LogHelper
{
	// Appends to log/yyyyMMdd.log beside the program; a failing log write is dropped.
	public static void WriteError(string message, Exception ex)
	{
		try
		{
			string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
			Directory.CreateDirectory(dir);
			File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
				DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [错误] " + message + Environment.NewLine + ex + Environment.NewLine);
		}
		catch (IOException)
		{
		}
		catch (UnauthorizedAccessException)
		{
		}
	}
}
