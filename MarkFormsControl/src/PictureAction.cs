namespace MarkFormsControl
{
    /// <summary>
    /// Picture-box actions of the correction panel (MarkPictureBox.CurrentAction); GotoPoint lies
    /// past the DrawType values.
    /// </summary>
    public static class PictureAction
    {
        public const int None = 0;
        public const int GotoPoint = 31;
    }
}
