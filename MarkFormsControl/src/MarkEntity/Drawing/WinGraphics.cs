/*
 * Adapts a System.Drawing Graphics to the StandardGraphics drawing calls, creating a new pen,
 * brush, font or string format for each call and disposing it when the call returns. Fonts are
 * built from a name and an integer size, and fill and text colors combine an alpha value with the
 * given color.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace MarkEntity.Drawing;

public class WinGraphics : StandardGraphics
{
	private Graphics g;
	public WinGraphics(Graphics g) => this.g = g;

	public override SizeF MeasureString(string text, string fontName, int fontSize)
	{
		using Font font = new Font(fontName, fontSize);
		// The measured size is in the units of the wrapped Graphics.
		return g.MeasureString(text, font);
	}
	public override void DrawRectangle(Color c, float width, Rectangle r)
	{
		using Pen pen = new Pen(c, width);
		g.DrawRectangle(pen, r);
	}
	public override void DrawRectangle(Color c, float width, Rectangle r, bool dash)
	{
		using Pen pen = new Pen(c, width);
		// When dash is true, the outline is drawn in the dash-dot pattern.
		pen.DashStyle = dash ? DashStyle.DashDot : DashStyle.Solid;
		g.DrawRectangle(pen, r);
	}
	public override void DrawString(string s, string fontName, int fontSize, int colorAlpha, Color color, Point p)
	{
		using Font f = new Font(fontName, fontSize);
		using SolidBrush brush = new SolidBrush(Color.FromArgb(colorAlpha, color));
		g.DrawString(s, f, brush, p);
	}
	/// <summary>
	/// The text is centered horizontally and set at the top of the rectangle, wrapping within its
	/// width.
	/// </summary>
	public override void DrawString(string s, string fontName, int fontSize, int colorAlpha, Color color, RectangleF rect, int align)
	{
		using var topCenterFormat = new StringFormat();
		topCenterFormat.LineAlignment = StringAlignment.Near;
		topCenterFormat.Alignment = StringAlignment.Center;
		using Font f = new Font(fontName, fontSize);
		using SolidBrush brush = new SolidBrush(Color.FromArgb(colorAlpha, color));
		g.DrawString(s, f, brush, rect, topCenterFormat);
	}
	/// <summary>
	/// colorAlpha must be from 0 to 255, or Color.FromArgb throws.
	/// </summary>
	public override void FillRectangle(int colorAlpha, Color color, Rectangle rec)
	{
		using SolidBrush brush = new SolidBrush(Color.FromArgb(colorAlpha, color));
		g.FillRectangle(brush, rec);
	}
	public override void FillRectangle(int colorAlpha, Color color, RectangleF rec)
	{
		using SolidBrush brush = new SolidBrush(Color.FromArgb(colorAlpha, color));
		g.FillRectangle(brush, rec);
	}
	public override void DrawLine(Color c, float width, float x1, float y1, float x2, float y2)
	{
		using Pen p = new Pen(c, width);
		g.DrawLine(p, x1, y1, x2, y2);
	}

}
