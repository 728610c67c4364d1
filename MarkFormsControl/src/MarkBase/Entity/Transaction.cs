using System.Data;

namespace MarkBase.Entity;

// One database transaction; Commit or Rollback ends it, later calls do nothing.
public class Transaction
{
	public Transaction(IDbTransaction tran) { DbTransaction = tran; }
	public IDbTransaction DbTransaction { get; private set; }

	public void Commit() => End(true);
	public void Rollback() => End(false);

	void End(bool commit)
	{
		var t = DbTransaction;
		if (t == null) return;
		DbTransaction = null;
		if (commit) t.Commit(); else t.Rollback();
		t.Dispose();
	}
}
