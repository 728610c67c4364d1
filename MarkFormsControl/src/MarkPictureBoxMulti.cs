using System.ComponentModel;
using MarkBase.Entity;
using MarkEntity.Papers;
using MarkEntity.Read;
using MarkFunction;
using MarkService;

namespace MarkFormsControl;

// Picture box for the pages of a read answer sheet of one paper.
public class MarkPictureBoxMulti : MarkPictureBox
{
	protected Paper paper;
	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public Paper Paper
	{
		get { return paper; }
		set { paper = value; }
	}

	ReadData shownData;
	int shownPage = -1;

	// Shows page pageIndex (0 front, 1 back; below 0 the sheet's own page) of the sheet rd; unless mustLoad,
	// the page already shown is kept. Returns an error text, or null when the page shows.
	public virtual string LoadImage(ReadData rd, int rowIndex, int pageIndex, bool mustLoad)
	{
		if (pageIndex < 0)
		{
			pageIndex = rd.PageIndex;
		}
		if (!mustLoad && rd == shownData && pageIndex == shownPage && ImageMat != null && !ImageMat.IsEmpty)
		{
			return null;
		}
		string imagePath = ReadFunc.GetLocalPicturePath(Constants.DataHelper, rd) + "_" + pageIndex + ".jpg";
		ImageMat = new MatSelf(imagePath, paper.ScanPara.PixelDepthScan, paper.ScanPara.ScanSolution);
		shownData = rd;
		shownPage = pageIndex;
		return ImageMat.IsEmpty ? "图片不存在：" + imagePath : null;
	}
}
