using System;
using System.Data;
using System.IO;
using MarkBase.Entity;
using Mono.Data.Sqlite;

namespace MarkService;

// The project's local data file data/<name>_data.db; a new file gets the schema shipped with the library.
public class SqliteHelper
{
	/// <summary>
	/// Opened on first use and kept open until Close.
	/// </summary>
	SqliteConnection connection;

	/// <summary>
	/// For example, "mark" gives data/mark_data.db under the program's folder.
	/// </summary>
	public SqliteHelper(string name, string folder = null)
	{
		Name = name;
		Folder = folder ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
		FileName = Path.Combine(Folder, name + "_data.db");
	}
	public string Name { get; }
	public string Folder { get; }
	public string FileName { get; }

	public SqliteConnection Connection
	{
		get
		{
			if (connection != null) return connection;
			Directory.CreateDirectory(Folder);
			// Checked before Open, because opening creates the file.
			bool isNew = !File.Exists(FileName);
			var cnn = new SqliteConnection("Data Source=" + FileName + ";Version=3;");
			cnn.Open();
			if (isNew)
			{
				using var s = typeof(SqliteHelper).Assembly.GetManifestResourceStream("MarkService.schema.sql");
				using var cmd = new SqliteCommand(new StreamReader(s).ReadToEnd(), cnn);
				// The whole schema script runs as one command.
				cmd.ExecuteNonQuery();
			}
			return connection = cnn;
		}
	}

	// A new transaction on the file; Commit or Rollback it.
	public Transaction Transaction => new Transaction(Connection.BeginTransaction());

	SqliteCommand Command(Transaction tran, string sql, DataPara[] paras)
	{
		// A null tran runs the command outside any transaction.
		var cmd = new SqliteCommand(sql, Connection, tran?.DbTransaction as SqliteTransaction);
		// A null value is bound as SQL NULL.
		foreach (var p in paras ?? new DataPara[0]) cmd.Parameters.Add(new SqliteParameter(p.Name, p.Value ?? DBNull.Value));
		return cmd;
	}

	public DataSet ExecuteDataset(string sql, params DataPara[] paras) => ExecuteDataset(null, sql, paras);
	public DataSet ExecuteDataset(Transaction tran, string sql, params DataPara[] paras)
	{
		using var cmd = Command(tran, sql, paras);
		var ds = new DataSet();
		new SqliteDataAdapter(cmd).Fill(ds);
		return ds;
	}

	public object ExecuteScalar(string sql, params DataPara[] paras) => ExecuteScalar(null, sql, paras);
	public object ExecuteScalar(Transaction tran, string sql, params DataPara[] paras)
	{
		using var cmd = Command(tran, sql, paras);
		var o = cmd.ExecuteScalar();
		// DBNull becomes null, so callers test for null in both the no-row and the NULL case.
		return o == DBNull.Value ? null : o;
	}

	public int ExecuteNonQuery(Transaction tran, string sql, params DataPara[] paras)
	{
		using var cmd = Command(tran, sql, paras);
		return cmd.ExecuteNonQuery();
	}

	public void Close()
	{
		// The next use of Connection opens the file again.
		connection?.Dispose();
		connection = null;
	}
}
