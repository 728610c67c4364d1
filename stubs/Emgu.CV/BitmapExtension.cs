// Stand-in for the OpenCV wrapper Emgu.CV: only the members the project calls.
// Converts between System.Drawing bitmaps and Mat: gray (8-bit indexed) 1 channel, alpha 4, else 3.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;

namespace Emgu.CV;

public static class BitmapExtension
{
	public static Mat ToMat(this Bitmap bitmap)
	{
		int c = bitmap.PixelFormat == PixelFormat.Format8bppIndexed && IsGray(bitmap.Palette) ? 1
			: Image.IsAlphaPixelFormat(bitmap.PixelFormat) ? 4 : 3;
		var mat = new Mat(bitmap.Height, bitmap.Width, DepthType.Cv8U, c);
		mat.SetTo(Copy(bitmap, c, null));
		return mat;
	}

	public static Bitmap ToBitmap(this Mat mat)
	{
		int c = mat.NumberOfChannels;
		var bitmap = new Bitmap(mat.Cols, mat.Rows, Format(c));
		if (c == 1)
		{
			ColorPalette palette = bitmap.Palette;
			for (int i = 0; i < 256; i++)
				palette.Entries[i] = Color.FromArgb(i, i, i);
			bitmap.Palette = palette;
		}
		Copy(bitmap, c, mat.GetRawData());
		return bitmap;
	}

	static PixelFormat Format(int channels) => channels == 1 ? PixelFormat.Format8bppIndexed
		: channels == 4 ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;

	static bool IsGray(ColorPalette palette)
	{
		for (int i = 0; i < palette.Entries.Length; i++)
		{
			Color e = palette.Entries[i];
			if (e.R != i || e.G != i || e.B != i)
				return false;
		}
		return palette.Entries.Length == 256;
	}

	// Reads the bitmap's pixels (values == null) or writes values into it, row by row.
	static byte[] Copy(Bitmap bitmap, int c, byte[] values)
	{
		int w = bitmap.Width, h = bitmap.Height, row = w * c;
		bool read = values == null;
		values ??= new byte[row * h];
		BitmapData bd = bitmap.LockBits(new Rectangle(0, 0, w, h), read ? ImageLockMode.ReadOnly : ImageLockMode.WriteOnly, Format(c));
		try
		{
			for (int y = 0; y < h; y++)
			{
				IntPtr line = bd.Scan0 + y * bd.Stride;
				if (read)
					Marshal.Copy(line, values, y * row, row);
				else
					Marshal.Copy(values, y * row, line, row);
			}
			return values;
		}
		finally
		{
			bitmap.UnlockBits(bd);
		}
	}
}
