namespace MarkEntity.Events
{
    /// <summary>
    /// The caller's hook for a changed sheet (handler: an EntityHandler value); returns an error
    /// text or null. tran is null outside a transaction.
    /// </summary>
    public delegate string ReadDataChange(MarkBase.Entity.Transaction tran, MarkEntity.Read.ReadData rd, int handler);
}
