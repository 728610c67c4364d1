using System;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.CvEnum;
using MarkBase.Entity;

namespace ImageEngine.Function;

public static class Graphi
{
	// A new image that fits inside width x height and keeps the source's aspect ratio.
	public static MatSelf ResizeImage(MatSelf src, int width, int height)
	{
		double ratio = Math.Min((double)width / src.Width, (double)height / src.Height);
		var dst = new MatSelf();
		CvInvoke.Resize(src, dst, new Size(Math.Max(1, (int)(src.Width * ratio)), Math.Max(1, (int)(src.Height * ratio))), 0, 0, Inter.Linear);
		return dst;
	}
}
