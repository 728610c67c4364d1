namespace MarkEntity.Question;

public class ComparisonClass
{
	// Reading order: top to bottom, then left to right.
	public int CompareArea(Area a, Area b)
	{
		int c = a.Rect.Y.CompareTo(b.Rect.Y);
		return c != 0 ? c : a.Rect.X.CompareTo(b.Rect.X);
	}
}
