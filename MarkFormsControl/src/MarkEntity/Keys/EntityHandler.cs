namespace MarkEntity.Keys
{
    /// <summary>
    /// What happened to a sheet, handed to ReadDataChange. 2 (subject moved) is passed as a
    /// literal by the subject view.
    /// </summary>
    public static class EntityHandler
    {
        public const int HandlerDelete = 1;
        public const int HandlerRefresh = 3;
    }
}
