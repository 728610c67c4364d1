using System.Linq;
using MarkEntity.Enums;
using MarkEntity.Papers;
using MarkEntity.Question;

namespace MarkEntity.Read;

// The read value of one block (area) of a sheet.
public class UploadData
{
	public UploadData(ReadData readData, short blockCode)
	{
		ReadData = readData;
		BlockCode = blockCode;
	}
	public ReadData ReadData { get; set; }
	public short BlockCode { get; set; }
	public string BlockString { get; set; } = "";
	// [0]: the marked options as bits (an option row), or the value.
	public int[] BlockValue { get; set; } = new int[1];
	public RectValueType blockValueType { get; set; }
	public int readErrorNumber { get; set; }
	// The value identifies the sheet or was confirmed.
	public bool isIdentity { get; set; }
	// Checked by a person, one by one or in a batch.
	public bool isProof { get; set; }
	public bool isProofBatch { get; set; }
	// Two readings of the block disagreed.
	public bool DifferentValue { get; set; }
	// Where the block was found on the scan.
	public float blockPosX { get; set; }
	public float blockPosY { get; set; }

	// Sets a typed value after checking it against the block's options; returns the error text or null.
	public string SetBlockString(string value, Paper paper)
	{
		value = (value ?? "").Trim();
		var area = Area(paper);
		if (area is AreaOmrOptions row)
		{
			var omr = row.AreaOmr;
			int v = 0;
			foreach (char c in value.ToUpper())
			{
				int i = omr.OptionString.IndexOf(c);
				if (i < 0) return $"“{c}”不是有效选项，可选：{omr.OptionString}";
				v |= omr.OptionValue[i];
			}
			return SetOptions(row, v);
		}
		if (area is AreaOmr group)
		{
			if (group.Options.Count > 0 && value.Length > group.Options.Count) return $"超出范围，最多{group.Options.Count}位";
			if (group.OptionString.Length > 0 && value.Any(c => group.OptionString.IndexOf(c) < 0)) return $"只能填写：{group.OptionString}";
		}
		Set(int.TryParse(value, out int n) ? n : 0, value);
		return null;
	}

	// Sets the value (marked option bits for an option row); returns the error text or null.
	public string SetBlockString(int value, Paper paper)
	{
		var area = Area(paper);
		if (area is AreaOmrOptions row) return SetOptions(row, value);
		if (area is AreaOmr) return SetBlockString(value.ToString(), paper);
		Set(value, value.ToString());
		return null;
	}

	AreaRead Area(Paper paper) => paper != null && paper.AreasObject.TryGetValue(BlockCode, out var a) ? a : null;

	string SetOptions(AreaOmrOptions row, int value)
	{
		var omr = row.AreaOmr;
		var bits = omr.OptionValue;
		if (value < 0 || (value & ~bits.Aggregate(0, (a, b) => a | b)) != 0) return "选项超出范围";
		int marked = bits.Count(b => (value & b) != 0);
		int error = OptionsError(row, marked);
		if (error != 0) return error == ReadErrorType.选择题错误 ? "单选题只能选一个选项" : $"最多只能选{row.MaxOptionCount}个选项";
		Set(value, new string(omr.OptionString.Where((c, i) => (value & bits[i]) != 0).ToArray()));
		return null;
	}

	// Too many marks: a single choice with more than one, or more than MaxOptionCount.
	static int OptionsError(AreaOmrOptions row, int marked) =>
		marked > 1 && (row.MaxOptionCount == 1 || row.AreaOmr.RectValueType == RectValueType.SingleSelect) ? ReadErrorType.选择题错误
		: row.MaxOptionCount > 1 && marked > row.MaxOptionCount ? ReadErrorType.选做题错误 : 0;

	void Set(int value, string text)
	{
		BlockValue[0] = value;
		BlockString = text;
		readErrorNumber &= ~ReadErrorType.AnswerErrors;
		isIdentity = isProof = true;
		isProofBatch = DifferentValue = false;
	}

	// The answer's error code as the paper sees its value now; without one it keeps the reader's mark error.
	internal int CheckError(Paper paper)
	{
		var area = Area(paper);
		if (area == null) return readErrorNumber;
		int kept = readErrorNumber & ~(ReadErrorType.AnswerErrors & ~ReadErrorType.标记错误), found = isProof ? 0 : Found(area);
		return found != 0 ? found : kept;
	}

	int Found(AreaRead area)
	{
		if (area is AreaOmrOptions row)
		{
			var omr = row.AreaOmr;
			int v = BlockValue[0], marked = omr.OptionValue.Count(b => (v & b) != 0);
			// A Char block is the absent (缺考) mark, a Digit block the cheating (舞弊) one: marked, they wait for a person.
			if (omr.RectValueType == RectValueType.Char) return v != 0 ? ReadErrorType.缺考 : 0;
			if (omr.RectValueType == RectValueType.Digit) return v != 0 ? ReadErrorType.舞弊 : 0;
			return OptionsError(row, marked);
		}
		if (blockValueType != RectValueType.Exam_number && area is not AreaBarcode) return 0;
		if (string.IsNullOrEmpty(BlockString)) return ReadErrorType.条码为空;
		var group = area as AreaOmr;
		return BlockString.Any(c => c == '?' || c == '*' || (group != null && group.OptionString.Length > 0 && group.OptionString.IndexOf(c) < 0)) ? ReadErrorType.条码错误 : 0;
	}
}
