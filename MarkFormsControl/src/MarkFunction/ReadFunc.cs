using System.IO;
using MarkEntity.Read;
using MarkService;

namespace MarkFunction;

public static class ReadFunc
{
	// The scans of a sheet sit beside the data file: data/<name>/<test paper>/<sheet id>_<page>.jpg; this is the path without "_<page>.jpg".
	public static string GetLocalPicturePath(SqliteHelper helper, ReadData rd) =>
		Path.Combine(helper.Folder, helper.Name, rd.TestPaperId.ToString(), rd.UserSheetPagesId.ToString());
}

public class ExamNumberFormater
{
	// Completes a typed exam number to the format: the number takes the format's last places,
	// the others keep the format's characters, '#' there becoming 0 ("2024####", "15" gives "20240015").
	public string FormatUserCode(string value, string format)
	{
		value = (value ?? "").Trim();
		if (string.IsNullOrEmpty(format) || value.Length >= format.Length) return value;
		return format.Substring(0, format.Length - value.Length).Replace('#', '0') + value;
	}
}
