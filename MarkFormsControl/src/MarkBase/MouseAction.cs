namespace MarkBase;

// Values of MarkPictureBox.CurrentAction; 0 is the default state.
public static class MouseAction
{
	public const int None = 0;
}
