/*
 * Abstract drawing calls that take colours, line widths, font names and sizes as plain values
 * rather than window-system objects. An implementation does the actual drawing.
 */
using System.Drawing;

namespace MarkEntity.Drawing;

// Drawing surface the areas draw on, independent of the window system.
public abstract class StandardGraphics
{
	public abstract SizeF MeasureString(string text, string fontName, int fontSize);
	public abstract void DrawRectangle(Color c, float width, Rectangle r);
	/// <summary>
	/// The dash flag selects a dashed outline.
	/// </summary>
	public abstract void DrawRectangle(Color c, float width, Rectangle r, bool dash);
	/// <summary>
	/// Alpha is passed apart from the colour, as in the FillRectangle overloads.
	/// </summary>
	public abstract void DrawString(string s, string fontName, int fontSize, int colorAlpha, Color color, Point p);
	public abstract void DrawString(string s, string fontName, int fontSize, int colorAlpha, Color color, RectangleF rect, int align);
	public abstract void FillRectangle(int colorAlpha, Color color, Rectangle rec);
	public abstract void FillRectangle(int colorAlpha, Color color, RectangleF rec);
	public abstract void DrawLine(Color c, float width, float x1, float y1, float x2, float y2);
}
