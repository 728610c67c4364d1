/*
 * Value kinds, numbered 0 to 7 from single select to handwriting.
 */
namespace MarkEntity.Enums;

public enum RectValueType
{
	SingleSelect = 0,
	MultiSelect = 1,
	Char = 2,
	Digit = 3,
	FillBlank = 4,
	OmrLocate = 5,
	Exam_number = 6,
	HandWrite = 7,
}
