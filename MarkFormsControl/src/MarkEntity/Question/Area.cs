using System.Drawing;
using MarkEntity.Drawing;

namespace MarkEntity.Question;

public class Area : AreaBase
{
	public Area() { }
	public Area(Part part, short blockCode)
	{
		Part = part;
		BlockCode = blockCode;
	}
	public Part Part { get; set; }
	public short BlockCode { get; set; }
	public bool Selected { get; set; }

	// Frame in blue, or red with the resize handle when selected. title is unused: the caller
	// (MarkPictureBoxEdit) passes null.
	public virtual void Draw(StandardGraphics g, string title)
	{
		g.DrawRectangle(Selected ? Color.Red : Color.Blue, Selected ? 2 : 1, Rect);
		if (Selected)
		{
			g.FillRectangle(255, Color.Red, ResizeRegion);
		}
	}
}
