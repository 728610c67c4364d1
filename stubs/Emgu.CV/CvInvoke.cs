// Stand-in for the OpenCV wrapper Emgu.CV: only the members the project calls.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;

namespace Emgu.CV;

public static class CvInvoke
{
	// Bilinear resize with OpenCV's pixel-centre mapping; src and dst may be the same Mat.
	public static void Resize(Mat src, Mat dst, Size dsize, double fx = 0, double fy = 0, Inter interpolation = Inter.Linear)
	{
		if (src.IsEmpty || dsize.Width <= 0 || dsize.Height <= 0)
			throw new ArgumentException("empty source or target size");
		int c = src.NumberOfChannels, sw = src.Cols, sh = src.Rows, w = dsize.Width, h = dsize.Height;
		byte[] s = src.GetRawData(), d = new byte[w * h * c];
		double sx = (double)sw / w, sy = (double)sh / h;
		for (int y = 0; y < h; y++)
		{
			double fy0 = Math.Max(0, Math.Min(sh - 1, (y + 0.5) * sy - 0.5));
			int y0 = (int)fy0, y1 = Math.Min(y0 + 1, sh - 1);
			double ay = fy0 - y0;
			for (int x = 0; x < w; x++)
			{
				double fx0 = Math.Max(0, Math.Min(sw - 1, (x + 0.5) * sx - 0.5));
				int x0 = (int)fx0, x1 = Math.Min(x0 + 1, sw - 1);
				double ax = fx0 - x0;
				for (int k = 0; k < c; k++)
				{
					double top = s[(y0 * sw + x0) * c + k] * (1 - ax) + s[(y0 * sw + x1) * c + k] * ax;
					double bottom = s[(y1 * sw + x0) * c + k] * (1 - ax) + s[(y1 * sw + x1) * c + k] * ax;
					d[(y * w + x) * c + k] = (byte)Math.Round(top * (1 - ay) + bottom * ay);
				}
			}
		}
		dst.Create(h, w, DepthType.Cv8U, c);
		dst.SetTo(d);
	}
}
