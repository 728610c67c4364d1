// Stand-in for the OpenCV wrapper Emgu.CV: only the members the project calls.
// A Mat holds 8-bit pixels, row by row, channels interleaved in OpenCV's order (gray, BGR or BGRA).
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV;

public class Mat : IDisposable
{
	byte[] data = new byte[0];
	public int Rows { get; private set; }
	public int Cols { get; private set; }
	public int NumberOfChannels { get; private set; }

	public Mat() { }
	public Mat(int rows, int cols, DepthType type, int channels) => Create(rows, cols, type, channels);

	public void Create(int rows, int cols, DepthType type, int channels)
	{
		Rows = rows; Cols = cols; NumberOfChannels = channels;
		data = new byte[rows * cols * channels];
	}

	public int Width => Cols;
	public int Height => Rows;
	public Size Size => new Size(Cols, Rows);
	public bool IsEmpty => data.Length == 0;

	public byte[] GetRawData() => (byte[])data.Clone();

	public void SetTo(byte[] values)
	{
		if (values.Length != data.Length)
			throw new ArgumentException("size of data does not match the Mat");
		Buffer.BlockCopy(values, 0, data, 0, data.Length);
	}

	public void SetTo(MCvScalar value)
	{
		double[] v = { value.V0, value.V1, value.V2, value.V3 };
		int c = NumberOfChannels;
		for (int i = 0; i < data.Length; i++)
			data[i] = (byte)Math.Max(0, Math.Min(255, Math.Round(v[i % c])));
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		data = new byte[0];
		Rows = Cols = 0;
	}
}
