/*
 * Exercises the picture-viewing WinForms controls by calling their protected handlers directly
 * through small subclasses. The tests then check zoom, scrolling, coordinate conversion, frame
 * drawing, thumbnail layout, merging of pasted pictures, tab painting and grid filter lists. Pages
 * are plain MatSelf images built by Page, and most tests use a 400×300 box over an 800×600 page.
 * Each test swaps the global Constants.DataHelper for one rooted in its own temporary folder and
 * restores it in Dispose, so tests that derive picture paths from it write under that folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using MarkBase.Entity;
using MarkEntity.Constant;
using MarkEntity.CustomItems.Ext;
using MarkEntity.Filters;
using MarkEntity.Drawing;
using MarkEntity.Papers;
using MarkEntity.Question;
using MarkEntity.Read;
using MarkFormsControl;
using MarkFunction;
using MarkService;
using Xunit;

namespace Tests.MarkFormsControl
{
	/// <summary>
	/// xunit runs the tests of the "MarkData" collection one after another, since they share
	/// Constants.DataHelper and the Global settings.
	/// </summary>
	[Collection("MarkData")]
	public class PictureTests : IDisposable
	{
		/// <summary>
		/// xunit builds a new instance for each test, so each test gets its own folder name.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "picture-tests-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// Points the shared data helper at this test's folder, under the name "pic".
		/// </summary>
		public PictureTests() => Constants.DataHelper = new SqliteHelper("pic", dir);

		public void Dispose()
		{
			// Puts back a helper named "mark" for whatever runs next. The delete ignores
			// IOException, which includes DirectoryNotFoundException when a test never created the
			// folder.
			Constants.DataHelper = new SqliteHelper("mark");
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}

		/// <summary>
		/// Builds an 8-bit image h rows high and w columns wide (the MatSelf constructor takes rows
		/// first), with every channel set to v. By default it is one white channel.
		/// </summary>
		internal static MatSelf Page(int w, int h, byte v = 255, int channels = 1)
		{
			var m = new MatSelf(h, w, DepthType.Cv8U, channels);
			m.SetTo(new MCvScalar(v, v, v));
			return m;
		}

		/// <summary>
		/// Exposes the control's protected input and paint handlers. Drag sends a button-down at
		/// one point and a button-up at another, with no move between them.
		/// </summary>
		class Box : MarkPictureBox
		{
			public void Hover(int x, int y) => OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
			public void Drag(MouseButtons b, Point from, Point to)
			{
				OnMouseDown(this, new MouseEventArgs(b, 1, from.X, from.Y, 0));
				OnMouseUp(new MouseEventArgs(b, 1, to.X, to.Y, 0));
			}
			public void PaintTo(Graphics g) => OnPaint(new PaintEventArgs(g, ClientRectangle));
			public void Wheel(int delta) => OnMouseWheel(this, new MouseEventArgs(MouseButtons.None, 0, 10, 10, delta));
		}

		/// <summary>
		/// A 400×300 control over an 800×600 white page, zoomed about the control's origin.
		/// </summary>
		static Box NewBox(double zoom = 1)
		{
			var box = new Box { Size = new Size(400, 300) };
			box.ImageMat = Page(800, 600);
			box.SetZoomScale(zoom, Point.Empty);
			return box;
		}

		[Theory]
		[InlineData(10, 4.0)]   // at most MaxScale
		[InlineData(0.1, 0.4)]  // at least 80 % of the scale that fits the page (min(400/800, 300/600) × 0.8)
		[InlineData(0.6, 0.6)]
		public void ZoomStaysWithinItsLimits(double wanted, double got)
		{
			using var box = NewBox();
			// 0.6 lies inside both limits and is kept as asked.
			box.SetZoomScale(wanted, Point.Empty);
			Assert.Equal(got, box.ZoomScale, 3);
		}

		[Theory]
		[InlineData(1.0, -120, 0.75)]
		[InlineData(0.9, 120, 1.0)]   // a step across 1 stops at 1
		[InlineData(1.2, -120, 1.0)]
		public void WheelStepZoomsAboutThePointer(double from, int delta, double to)
		{
			using var box = NewBox(from);
			// With the page scrolled, the point under the pointer must stay put: its image
			// position before and after the step may differ by at most one pixel of rounding.
			box.HorizontalScrollBar.Value = 200;
			box.VerticalScrollBar.Value = 150;
			var pointer = new Point(200, 100);
			Point before = box.PointNoScale(pointer);
			box.ChangeScale(delta, pointer);
			Assert.Equal(to, box.ZoomScale, 3);
			Point after = box.PointNoScale(pointer);
			Assert.InRange(after.X - before.X, -1, 1);
			Assert.InRange(after.Y - before.Y, -1, 1);
		}

		[Fact]
		public void PointsConvertBetweenControlAndImage()
		{
			// Scroll values count in image pixels. At zoom 2 with horizontal scroll 100, control
			// point (50, 20) maps to (50 / 2 + 100, 20 / 2) = (125, 10), and PointToScale maps it
			// back.
			using var box = NewBox(2);
			box.HorizontalScrollBar.Value = 100;
			Assert.Equal(new Point(125, 10), box.PointNoScale(new Point(50, 20)));
			Assert.Equal(new Point(50, 20), box.PointToScale(new Point(125, 10)));
		}

		[Fact]
		public void WheelScrollsAndMiddleDragPans()
		{
			using var box = NewBox(2);
			// A wheel notch of -120 sent through OnMouseWheel moves the vertical bar by one
			// SmallChange.
			int step = box.VerticalScrollBar.SmallChange;
			box.Wheel(-120);
			Assert.Equal(step, box.VerticalScrollBar.Value);
			// A middle-button drag pans against the pointer: moving the pointer (-40, -20) control
			// pixels at zoom 2 scrolls by (+20, +10) image pixels.
			box.OnMouseDown(box, new MouseEventArgs(MouseButtons.Middle, 1, 100, 100, 0));
			box.Hover(60, 80);
			Assert.Equal(new Point(20, step + 10), new Point(box.HorizontalScrollBar.Value, box.VerticalScrollBar.Value));
		}

		[Fact]
		public void LeftDragWithAnActionGivesTheFrameInImagePixels()
		{
			using var box = NewBox(2);
			box.HorizontalScrollBar.Value = 100;
			box.CurrentAction = (int)DrawType.OmrType;
			// With an action set, control points (110, 70) and (10, 20) map to image points (155,
			// 35) and (105, 10). The frame is normalised to start at the smaller corner, giving
			// (105, 10, 50, 25) even though the drag ran up and to the left.
			box.Drag(MouseButtons.Left, new Point(110, 70), new Point(10, 20));
			Assert.Equal(new Rectangle(105, 10, 50, 25), box.CurrentRectangleNoScale);
		}

		[Fact]
		public void CurrentAreaMovesAndResizesWithTheMouse()
		{
			using var box = new Box { Size = new Size(400, 300) };
			var area = new Area { Rect = new Rectangle(50, 50, 40, 30) };
			box.CurrentArea = area;
			// In this box, area coordinates match control points one to one. Inside the area the
			// cursor offers a move, and the drag shifts the area by (20, 30).
			box.Hover(60, 60);
			Assert.Equal(Cursors.SizeAll, box.Cursor);
			box.Drag(MouseButtons.Left, new Point(60, 60), new Point(80, 90));
			Assert.Equal(new Rectangle(70, 80, 40, 30), area.Rect);
			// (110, 110) is the moved area's bottom-right corner. Dragging it by (20, 10) grows
			// the area to 60×40 while its top-left corner stays put.
			box.Hover(110, 110);
			Assert.Equal(Cursors.SizeNWSE, box.Cursor);
			box.Drag(MouseButtons.Left, new Point(110, 110), new Point(130, 120));
			Assert.Equal(new Rectangle(70, 80, 60, 40), area.Rect);
		}

		[Fact]
		public void WithoutAnImageTheBoxSaysSo()
		{
			using var box = new Box { Size = new Size(400, 300) };
			using var bmp = new Bitmap(400, 300);
			using (var g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				box.PaintTo(g);
			}
			// Looks for at least one strongly red pixel in the band x 100–299, y 100–129 of the
			// painted empty box.
			Assert.Contains(Enumerable.Range(100, 200).SelectMany(x => Enumerable.Range(100, 30).Select(y => bmp.GetPixel(x, y))),
				c => c.R > 200 && c.G < 80 && c.B < 80);
		}

		[Fact]
		public void OmrImageShowPutsTitleAndImageSideBySide()
		{
			using var c = new ControlOmrImageShow();
			c.Title = "第1题";
			c.Image = Page(50, 20);
			var img = c.Controls.OfType<MarkPictureBox>().Single();
			var title = c.Controls.OfType<Label>().Single();
			// The label comes first and the picture box starts at its right edge, at the image's
			// own 50×20 size. The control ends at the picture's right edge and is as high as the
			// image.
			Assert.Equal(title.Right, img.Left);
			Assert.Equal(new Size(50, 20), img.Size);
			Assert.Equal(new Size(img.Right, 20), c.Size);
		}

		[Theory]
		[InlineData(true, 2, 820, 600, 395, 282)]   // horizontal sheets, limited by the width
		[InlineData(true, 1, 2000, 600, 406, 290)]  // limited by the height
		[InlineData(false, 4, 820, 600, 195, 273)]  // upright sheets, limited by the width
		public void ThumbnailsFillPerReadCountARowAndScanThumbCountRows(bool horizontal, int perRead, int w, int h, int picW, int picH)
		{
			// Two rows of thumbnails, so ChangeSize makes ScanThumbCount × perRead boxes. The
			// expected sizes keep a width-to-height ratio of about 1.4 for horizontal sheets and
			// its inverse for upright ones, as in 395×282, 406×290 and 195×273.
			Global.ParaSys.ScanThumbCount = 2;
			using var panel = new FlowLayoutPanelSelf();
			panel.ChangeSize(new Paper { new Part { IsHorizontal = horizontal } }, perRead, w, h);
			panel.AddPic(Enumerable.Range(0, perRead).Select(i => Page(300, 200, (byte)i)).ToArray());
			var boxes = panel.Controls.OfType<PictureBox>().ToList();
			Assert.Equal(2 * perRead, boxes.Count);
			Assert.All(boxes, b => Assert.Equal(new Size(picW, picH), b.Size));
			Assert.InRange(panel.Width, 0, w);
			// Positions are fixed only after layout. The first perRead boxes share a top, and the
			// box at index perRead starts the next row.
			panel.PerformLayout();
			Assert.All(boxes.Take(perRead), b => Assert.Equal(boxes[0].Top, b.Top));
			Assert.True(boxes[perRead].Top > boxes[0].Top);
		}

		[Fact]
		public void ThumbnailsRollWithTheNewestLastAndClearFreesThem()
		{
			Global.ParaSys.ScanThumbCount = 2;
			using var panel = new FlowLayoutPanelSelf();
			panel.ChangeSize(new Paper { new Part { IsHorizontal = true } }, 1, 820, 600);
			// Pages of grey 60, 120 and 180 go into a panel of two boxes. The oldest drops out and
			// the newest is last, so red reads 120, then 180.
			for (byte v = 1; v <= 3; v++)
			{
				panel.AddPic(new[] { Page(300, 200, (byte)(v * 60)) });
			}
			var boxes = panel.Controls.OfType<PictureBox>().ToList();
			Assert.Equal(new[] { 120, 180 }, boxes.Select(b => (int)((Bitmap)b.Image).GetPixel(5, 5).R));
			// Clear only empties the boxes and hides the panel.
			panel.Clear();
			Assert.All(boxes, b => Assert.Null(b.Image));
			Assert.False(panel.Visible);
			panel.AddPic(new[] { Page(300, 200) });
			Assert.All(boxes, b => Assert.True(b.IsDisposed));   // the next picture lays the panel out anew
		}

		/// <summary>
		/// Unlike Box, this control's OnMouseDown takes only the event arguments. ClickAt sends a
		/// left press and Press sends a key-down.
		/// </summary>
		class Edit : MarkPictureBoxEdit
		{
			public void ClickAt(int x, int y) => OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			public void Press(Keys k) => OnKeyDown(new KeyEventArgs(k));
		}

		// Mono's X11 clipboard carries no pictures, so the picture is put where Ctrl+V (PastImage) puts it.
		static Edit WithPastedPicture()
		{
			// Builds a 200×100 page of grey 128 and a 20×10 picture whose left 10×10 is black and
			// whose right half is grey 200. The picture goes in through the private images field
			// at page rectangle (40, 35, 20, 10).
			var box = new Edit { Size = new Size(400, 300) };
			box.ImageMat = Page(200, 100, 128);
			var pic = new Bitmap(20, 10);
			using (var g = Graphics.FromImage(pic))
			{
				g.Clear(Color.FromArgb(200, 200, 200));
				g.FillRectangle(Brushes.Black, 0, 0, 10, 10);
			}
			var images = (Dictionary<Area, Image>)typeof(MarkPictureBoxEdit).GetField("images", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
			images.Add(new Area { Rect = new Rectangle(40, 35, 20, 10) }, pic);
			return box;
		}

		[Fact]
		public void ApplyMergesThePastedPictureIntoThePage()
		{
			using var box = WithPastedPicture();
			MatSelf page = box.Apply();
			Assert.Equal(1, page.NumberOfChannels);
			byte[] px = page.GetRawData();
			// Row 38 of the single-channel, 200-wide page starts at 38 × 200. Columns 40–49 hold
			// the black half and columns 50–59 the grey half.
			Assert.Equal(0, px[38 * 200 + 45]);    // the picture's black half
			Assert.Equal(255, px[38 * 200 + 55]);  // its grey paper brightened to white
			Assert.Equal(128, px[38 * 200 + 30]);  // beside it, untouched
			// The merge uses up the pasted pictures, so a second Apply has nothing to write and
			// returns null.
			Assert.Null(box.Apply());
			using var none = WithPastedPicture();
			none.ImageMat = null;
			Assert.ThrowsAny<Exception>(() => none.Apply());   // a failed merge is not "nothing to write"
		}

		[Fact]
		public void ClickSelectsThePastedPictureAndRemoveDropsIt()
		{
			using var box = WithPastedPicture();
			// A click outside every pasted picture selects nothing. (45, 38) lies inside the
			// picture and selects its Area.
			box.ClickAt(150, 80);
			Assert.Null(box.CurrentArea);
			box.ClickAt(45, 38);
			Assert.True(((Area)box.CurrentArea).Selected);
			box.RemoveCurrentImage();
			Assert.Null(box.Apply());
			// After removal, the page keeps its grey 128 everywhere.
			Assert.All(box.ImageMat.GetRawData(), b => Assert.Equal(128, b));
			// Ctrl+V with a picture that Mono's clipboard reports but does not hand back: told there is none, nothing pasted.
			var ui = new ExcelUi().Box("OK");
			// The key press runs inside ui.Run, set up with Box("OK"). The assertions expect Apply
			// to find nothing to write and exactly one recorded message.
			Assert.Null(ui.Run(() =>
			{
				Clipboard.SetImage(new Bitmap(4, 4));
				box.Press(Keys.Control | Keys.V);
				return box.Apply();
			}));
			Assert.Equal(new[] { "|剪切板上没有图片。" }, ui.Messages);
		}

		class Tabs : KMenuTabControl
		{
			public void PaintTo(Graphics g) => OnPaint(new PaintEventArgs(g, ClientRectangle));
		}

		[Fact]
		public void TabControlPaintsTheSelectedTabYellowAndTheOthersGreen()
		{
			// CreateControl gives the control a handle so GetTabRect can measure the tabs. Mid
			// samples the centre pixel of each tab.
			using var tabs = new Tabs { Size = new Size(400, 300) };
			tabs.TabPages.Add("扫描");
			tabs.TabPages.Add("纠错");
			tabs.CreateControl();
			using var bmp = new Bitmap(400, 300);
			using (var g = Graphics.FromImage(bmp))
			{
				tabs.PaintTo(g);
			}
			Color Mid(int i)
			{
				Rectangle r = tabs.GetTabRect(i);
				return bmp.GetPixel(r.X + r.Width / 2, r.Y + r.Height / 2);
			}
			// Halving and then doubling the green value lets both 236 and 237 match.
			Assert.Equal(new[] { 255, 236 }, new[] { (int)Mid(0).R, (int)Mid(0).G / 2 * 2 });
			Assert.Equal(41, Mid(1).R);
		}

		[Theory]
		[InlineData(typeof(MarkPictureBoxEdit), 8, 1, 1)]
		[InlineData(typeof(MarkPictureBoxMulti), 24, 3, -1)]  // -1: the sheet's own page
		public void LoadImageShowsTheSheetsPagePicture(Type type, int depth, int channels, int page)
		{
			// Both types are driven through MarkPictureBoxMulti. The scan is a 60×40 JPEG, black
			// on its left half, saved at the local picture path plus "_1.jpg".
			var rd = new ReadData { TestPaperId = 5, UserSheetPagesId = 9, PageIndex = 1 };
			string file = ReadFunc.GetLocalPicturePath(Constants.DataHelper, rd) + "_1.jpg";
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (var scan = new Bitmap(60, 40))
			{
				using (var g = Graphics.FromImage(scan))
				{
					g.Clear(Color.White);
					g.FillRectangle(Brushes.Black, 0, 0, 30, 40);
				}
				scan.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			using var box = (MarkPictureBoxMulti)Activator.CreateInstance(type);
			// PixelDepthScan 8 gives one channel and 24 gives three. LoadImage returns null when
			// it succeeds.
			box.Paper = new Paper { ScanPara = new ScanPara { PixelDepthScan = depth, ScanSolution = 200 } };
			Assert.Null(box.LoadImage(rd, 0, page, true));
			Assert.Equal(new Size(60, 40), box.Image.Size);
			Assert.Equal(channels, box.ImageMat.NumberOfChannels);
			byte[] px = box.ImageMat.GetRawData();
			// The offset (row 20 × 60 + column) × channels reads the first channel of one pixel in
			// each half. The ranges allow for JPEG loss.
			Assert.InRange(px[(20 * 60 + 10) * channels], 0, 20);
			Assert.InRange(px[(20 * 60 + 50) * channels], 235, 255);
		}

		[Fact]
		public void MissingPagePictureLeavesTheBoxEmptyAndSaysSo()
		{
			// No picture exists for sheet page 404, so LoadImage returns a message and leaves
			// Image null.
			using var box = new MarkPictureBoxMulti { Paper = new Paper() };
			Assert.Contains("图片不存在", box.LoadImage(new ReadData { TestPaperId = 5, UserSheetPagesId = 404 }, 0, 0, true));
			Assert.Null(box.Image);
		}

		class OneFilterHeader : global::MarkFormsControl.Grid.DataGridViewAutoFilterColumnHeaderCellSelf
		{
			/// <summary>
			/// Gives the header exactly one filter entry. Updating and resetting do nothing, so
			/// only the showing and hiding of the list is under test.
			/// </summary>
			protected override void PopulateFilters() => filters.Add(new CustomFilter(FilterTypes.ColumnTextFilter, "答案", "1", FilterValueTypes.Reset, "全部"));
			protected override void UpdateFilter() { }
			public override void ResetFilter() { }
		}

		[Fact]
		public void GridInitHidesTheOpenFilterLists()
		{
			// The form is shown so the grid and the list the header opens get handles and can
			// become visible.
			using var form = new Form();
			var grid = new global::MarkFormsControl.DataGrid { Dock = DockStyle.Fill };
			form.Controls.Add(grid);
			grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderCell = new OneFilterHeader() });
			form.Show();
			((OneFilterHeader)grid.Columns[0].HeaderCell).ShowDropDownList();
			Assert.Contains(grid.Controls.OfType<ListBox>(), l => l.Visible);
			grid.Init();
			Assert.DoesNotContain(grid.Controls.OfType<ListBox>(), l => l.Visible);
		}

		[Fact]
		public void WinGraphicsDrawsTheSelectedArea()
		{
			using var bmp = new Bitmap(100, 100);
			using (var g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				// Only the outline of a selected area is drawn: the top edge at (40, 20) is pure
				// red, while (40, 35) inside the area stays white.
				new Area { Rect = new Rectangle(20, 20, 40, 30), Selected = true }.Draw(new WinGraphics(g), null);
			}
			Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(40, 20).ToArgb());
			Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(40, 35).ToArgb());
		}
	}
}
