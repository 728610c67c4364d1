using System;
using System.Collections.Generic;
using MarkBase.Entity;
using static MarkService.Constants;

namespace MarkService;

// System parameters kept in the data file.
public static class SysParaService
{
	public static string GetValue(string key) => DataHelper.ExecuteScalar("select para_value from sys_para where para_key=@k", new DataPara("@k", key))?.ToString();

	public static void Save(string key, object value) =>
		DataHelper.ExecuteNonQuery(null, "insert or replace into sys_para (para_key, para_value) values (@k, @v)", new DataPara("@k", key), new DataPara("@v", value?.ToString()));
}

// Titles of ids: table xx_name has the columns name_id and name_title (bc_school: school_id, school_title).
public static class TableTitles
{
	static readonly Dictionary<string, string> titles = new Dictionary<string, string>();

	public static string GetTitleById(string tableName, long id)
	{
		string key = DataHelper.FileName + "|" + tableName + "|" + id;
		if (titles.TryGetValue(key, out var t)) return t;
		string name = tableName.Substring(tableName.IndexOf('_') + 1);
		t = DataHelper.ExecuteScalar($"select {name}_title from {tableName} where {name}_id=@id", new DataPara("@id", id))?.ToString() ?? "";
		return titles[key] = t;
	}
}

public static class SqlFunc
{
	// A date stored as seconds since 1970-01-01 UTC, in local time.
	public static DateTime intToDate(int value) => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(value).ToLocalTime();
}

public static class ExamNumberHelper
{
	// The school of the student with this exam number in the paper's roster, 0 when none.
	public static long getSchoolIdByExamNumer(long testPaperId, string examNumber) =>
		Convert.ToInt64(DataHelper.ExecuteScalar("select school_id from mk_test_paper_roster where test_paper_id=@tp and exam_number=@en limit 1",
			new DataPara("@tp", testPaperId), new DataPara("@en", examNumber)) ?? 0L);
}
