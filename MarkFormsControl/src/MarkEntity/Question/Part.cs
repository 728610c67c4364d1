using System.Collections.Generic;

namespace MarkEntity.Question;

// One side of an answer sheet; PartIndex & 1 picks the page image (_0 front, _1 back).
public class Part
{
	public int PartIndex { get; set; }
	public bool IsHorizontal { get; set; }
	public List<AreaRead> AreasUserCode { get; set; }
}
