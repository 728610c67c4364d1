using System.Collections.Generic;
using System.Linq;

namespace MarkEntity.Read;

// The error bits of a read sheet, with a message for some of them.
public class ReadMessage
{
	public int ReadState { get; set; }
	public Dictionary<int, string> MessageDic { get; } = new Dictionary<int, string>();

	public void Add(int code) => Add(code, null);

	public void Add(int code, string message)
	{
		ReadState |= code;
		if (message != null) MessageDic[code] = message;
	}

	// Clears every bit of codes, with the messages of those bits.
	public void Remove(uint codes)
	{
		ReadState &= ~(int)codes;
		foreach (var k in MessageDic.Keys.Where(k => (k & codes) != 0).ToList()) MessageDic.Remove(k);
	}
}
