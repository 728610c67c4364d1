using System;
using System.Drawing;
using System.IO;
using Emgu.CV;
using Emgu.CV.CvEnum;

namespace MarkBase.Entity;

// A page image (or a piece of one) with the helpers the controls use.
public class MatSelf : Mat
{
	public MatSelf() { }

	public MatSelf(int rows, int cols, DepthType type, int channels) : base(rows, cols, type, channels) { }

	// Loads a scan: pixelDepth 1 gives black and white, up to 8 gray, more colour (BGR); a missing
	// or unreadable file gives an empty image. The resolution (dpi) goes with the bitmap.
	public MatSelf(string fileName, int pixelDepth, int resolution)
	{
		Resolution = resolution;
		Bitmap bitmap;
		try
		{
			bitmap = new Bitmap(fileName);
		}
		catch (Exception ex) when (ex is ArgumentException || ex is IOException || ex is OutOfMemoryException)
		{
			return;
		}
		using (bitmap)
		using (Mat mat = bitmap.ToMat())
		{
			Assign(mat.GetRawData(), mat.Rows, mat.Cols, mat.NumberOfChannels, pixelDepth > 8 ? 3 : 1);
		}
		if (pixelDepth == 1)
		{
			byte[] d = GetRawData();
			for (int i = 0; i < d.Length; i++)
				d[i] = d[i] < 128 ? (byte)0 : (byte)255;
			SetTo(d);
		}
	}

	// A copy of the part of image inside rect; the part outside the image is dropped.
	public MatSelf(Mat image, Rectangle rect)
	{
		Resolution = (image as MatSelf)?.Resolution ?? 0;
		rect.Intersect(new Rectangle(Point.Empty, image.Size));
		if (rect.Width <= 0 || rect.Height <= 0)
			return;
		int c = image.NumberOfChannels, w = image.Cols;
		byte[] s = image.GetRawData(), d = new byte[rect.Width * rect.Height * c];
		for (int y = 0; y < rect.Height; y++)
			Buffer.BlockCopy(s, ((rect.Y + y) * w + rect.X) * c, d, y * rect.Width * c, rect.Width * c);
		Assign(d, rect.Height, rect.Width, c, c);
	}

	public int Resolution { get; private set; }

	public void Resize(double ratio)
	{
		if (ratio == 1 || IsEmpty)
			return;
		CvInvoke.Resize(this, this, new Size(Math.Max(1, (int)(Width * ratio)), Math.Max(1, (int)(Height * ratio))), 0, 0, Inter.Linear);
	}

	public void CopyTo(MatSelf target, Rectangle rect) => CopyTo(this, target, rect);

	// Writes src into target at rect's top-left, converting the channels to the target's; what falls
	// outside the target is dropped.
	public static void CopyTo(Mat src, Mat target, Rectangle rect)
	{
		Rectangle r = new Rectangle(rect.Location, src.Size);
		r.Intersect(new Rectangle(Point.Empty, target.Size));
		if (r.Width <= 0 || r.Height <= 0)
			return;
		int sc = src.NumberOfChannels, tc = target.NumberOfChannels;
		byte[] s = Convert(src.GetRawData(), sc, tc), t = target.GetRawData();
		for (int y = r.Top; y < r.Bottom; y++)
			Buffer.BlockCopy(s, ((y - rect.Y) * src.Cols + r.X - rect.X) * tc, t, (y * target.Cols + r.X) * tc, r.Width * tc);
		target.SetTo(t);
	}

	// Stretches the levels so that the brightest value becomes white (a grey paper background turns
	// white); alpha is left alone.
	public static void Brightening(Mat img)
	{
		byte[] d = img.GetRawData();
		int c = img.NumberOfChannels, colours = c == 4 ? 3 : c, max = 0;
		for (int i = 0; i < d.Length; i++)
			if (i % c < colours)
				max = Math.Max(max, d[i]);
		if (max == 0 || max == 255)
			return;
		for (int i = 0; i < d.Length; i++)
			if (i % c < colours)
				d[i] = (byte)Math.Min(255, d[i] * 255 / max);
		img.SetTo(d);
	}

	// A bitmap copy of the image, stamped with its resolution; dispose true frees the image after.
	public Bitmap ToBitmap(bool dispose)
	{
		Bitmap bitmap = BitmapExtension.ToBitmap(this);
		if (Resolution > 0)
			bitmap.SetResolution(Resolution, Resolution);
		if (dispose)
			Dispose();
		return bitmap;
	}

	void Assign(byte[] data, int rows, int cols, int channels, int toChannels)
	{
		Create(rows, cols, DepthType.Cv8U, toChannels);
		SetTo(Convert(data, channels, toChannels));
	}

	// Channel conversion gray <-> BGR(A); gray is 0.299 R + 0.587 G + 0.114 B, as OpenCV weighs it.
	static byte[] Convert(byte[] s, int from, int to)
	{
		if (from == to)
			return s;
		int n = s.Length / from;
		byte[] d = new byte[n * to];
		for (int i = 0; i < n; i++)
		{
			int a = i * from, b = i * to;
			if (from == 1)
			{
				d[b] = d[b + 1] = d[b + 2] = s[a];
			}
			else if (to == 1)
			{
				d[b] = (byte)Math.Round(0.114 * s[a] + 0.587 * s[a + 1] + 0.299 * s[a + 2]);
				continue;
			}
			else
			{
				d[b] = s[a]; d[b + 1] = s[a + 1]; d[b + 2] = s[a + 2];
			}
			if (to == 4)
				d[b + 3] = 255;
		}
		return d;
	}
}
