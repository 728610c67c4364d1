namespace MarkInterface
{
    /// <summary>
    /// The caller's single-sheet reader; the correction panel only keeps a reference to it.
    /// </summary>
    public interface IPaperReadOne
    {
    }
}
