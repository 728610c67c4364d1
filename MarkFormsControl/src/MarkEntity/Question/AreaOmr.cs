using System.Collections.Generic;
using System.Linq;
using MarkEntity.Enums;

namespace MarkEntity.Question;

// A group of option rows: OptionString holds one character per option ("ABCD"), OptionValue its bit.
public class AreaOmr : AreaRead
{
	public List<AreaOmrOptions> Options { get; set; } = new List<AreaOmrOptions>();
	public string OptionString { get; set; } = "";
	int[] optionValue;
	// Unless set, option i has the bit 1 << i.
	public int[] OptionValue
	{
		get => optionValue ?? OptionString.Select((_, i) => 1 << i).ToArray();
		set => optionValue = value;
	}
	public int OptionCount => OptionString.Length;
	public RectValueType RectValueType { get; set; }
	// Marked value to sheet block id, for a subject-choice block.
	public Dictionary<int, int> PaperSets { get; set; }
}

// One row (question) of an AreaOmr; MaxOptionCount 1 means a single choice.
public class AreaOmrOptions : AreaRead
{
	public AreaOmr AreaOmr { get; set; }
	public int MaxOptionCount { get; set; }
}
