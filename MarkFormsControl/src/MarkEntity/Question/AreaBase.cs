using System.Drawing;

namespace MarkEntity.Question;

// A rectangle on the page image, in image pixels.
public abstract class AreaBase
{
	private const int HandleSize = 8;
	public Rectangle Rect { get; set; }

	// Square handle centred on the bottom-right corner: dragging it resizes the area.
	public Rectangle ResizeRegion => new Rectangle(Rect.Right - HandleSize / 2, Rect.Bottom - HandleSize / 2, HandleSize, HandleSize);

	public bool IsVisible(Point p) => Rect.Contains(p);

	public void ChangeRectPosition(int x, int y) => Rect = new Rectangle(x, y, Rect.Width, Rect.Height);

	// Called after the mouse changed the rectangle: keeps it at least one pixel wide and high.
	public virtual void DrawingFinish()
	{
		Rectangle r = Rect;
		r.Width = System.Math.Max(1, r.Width);
		r.Height = System.Math.Max(1, r.Height);
		Rect = r;
	}
}
