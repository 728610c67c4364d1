namespace MarkFormsControl
{
    /// <summary>
    /// Codes the correction views hand to the caller's correctSubmits (the views also pass 11 and
    /// 90 as literals).
    /// </summary>
    public static class Correction2Submit
    {
        public const int btnSubmit = 1;
        public const int btnSubmitDeal = 2;
        public const int cbJustByTitle = 3;
    }
}
