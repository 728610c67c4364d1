using System.Collections.Generic;
using MarkEntity.Question;

namespace MarkEntity.Papers;

// An answer-sheet template: its parts (page sides) in order, read PerReadCount at a time.
public class Paper : List<Part>
{
	public int PerReadCount { get; set; } = 1;
	public ScanPara ScanPara { get; set; } = new ScanPara();
	public bool IsCheckModel { get; set; }
	// Every read area by block code (option rows, groups, barcodes, ...).
	public Dictionary<short, AreaRead> AreasObject { get; } = new Dictionary<short, AreaRead>();
	public Dictionary<short, string> Titles { get; } = new Dictionary<short, string>();

	// The parts of each sheet, keyed by the index of its first part (a read's PageIndex).
	public Dictionary<int, List<Part>> PaperSheet
	{
		get
		{
			var sheets = new Dictionary<int, List<Part>>();
			for (int i = 0; i < Count; i += PerReadCount)
				sheets[i] = GetRange(i, System.Math.Min(PerReadCount, Count - i));
			return sheets;
		}
	}

	public string GetOmrTitle(short blockCode) => Titles.TryGetValue(blockCode, out var t) ? t : blockCode.ToString();
}

public class ScanPara
{
	// Bits per pixel of the scans: 1 black and white, 8 gray, 24 colour.
	public int PixelDepthScan { get; set; } = 8;
	// Dots per inch.
	public int ScanSolution { get; set; } = 150;
}
