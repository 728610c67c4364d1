using System.Collections.Generic;
using System.Linq;

namespace MarkEntity.Enums;

// Read error codes: one bit each; answer errors sit on an answer, the others on the sheet.
public static class ReadErrorType
{
	public const int 选择题错误 = 1, 条码为空 = 2, 缺考 = 4, 舞弊 = 8, 条码错误 = 16, 考号重复 = 32, 考号不存在 = 64,
		定位点错误 = 128, 图片尺寸错误 = 256, 图片方向错误 = 512, 试卷折角 = 1024, 科目错误 = 2048, 未识别 = 4096,
		学校错误 = 8192, 其他错误 = 16384, 选做题错误 = 32768, 未匹配学生 = 65536, 无条码信息 = 131072,
		信息和学校错误 = 262144, 标记错误 = 524288, 客观题批量 = -100, 主观题批量 = -101;

	// Bits that belong to an answer (UploadData.readErrorNumber).
	public const int AnswerErrors = 选择题错误 | 条码为空 | 缺考 | 舞弊 | 条码错误 | 选做题错误 | 标记错误;

	public static readonly Dictionary<int, string> Strings = typeof(ReadErrorType).GetFields()
		.Where(f => f.IsLiteral && f.Name != nameof(AnswerErrors))
		.ToDictionary(f => (int)f.GetValue(null), f => f.Name);
}

public enum MathExpCharType : uint
{
	汉字拼音 = 1,
	五笔拼音 = 2,
}
