using ImageEngine;
using MarkBase;
using MarkEntity;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MarkFormsControl
{
	/// <summary>
	/// Values are explicit and have gaps at 8 and 14 to 20, so casting an arbitrary int can give an
	/// undefined member.
	/// </summary>
	public enum DrawType : int
	{
		None = 0,					// 未设置
		PostionType = 1,			// 定位点
		PostionTypeAssist = 13,		// 准考证定位点
		OmrType = 2,				// 选项区
		BarcodeType = 3,			// 条码科目
		SubjectType = 4,			// 传统科目
		IcrType = 5,
		HandMark = 6,
		IcrsType = 7,
		PaperDirectionType = 9,		// 方向标记点
		CorrectedImage = 10,
		AttendAreaType = 11,		// 考号段
		InfoMask = 12,				// 信息遮罩
		OmrUserCode = 21,			// 书写码
		BarCodeUserCode = 22,		// 条码码
		OmrQuestionSingle = 23,					// 单选
		OmrQuestionMult = 24,					// 多选
		OmrOptional = 25,					// 任选
		OmrAbsentMark = 26,					// 缺考
		OmrCheatMark = 27,					// 违纪
		Eraser = 28,					// 橡皮擦
		LineType = 29,			// 绘画
		ImageCut = 30,			// 抠图
	}

}
