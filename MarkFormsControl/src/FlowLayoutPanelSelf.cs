/*
 * Shows scan thumbnails as a grid of picture boxes. ChangeSize records the available area, the
 * number of sheets per read and the page orientation. The first AddPic after construction or Clear
 * rebuilds the boxes, then fills them. The row count comes from the global ScanThumbCount and the
 * column count from sheets per read, and thumbnails are sized to fit both at a 1.4 aspect ratio.
 * Each AddPic fills the leading boxes and then moves them back, so later calls reuse the oldest
 * boxes first.
 */
using MarkEntity;
using MarkBase;
using Emgu.CV;
using MarkBase.Entity;
using MarkEntity.Drawing;
using ImageEngine.Function;
using System.Drawing;
using System.Windows.Forms;


using MarkEntity.Constant;
using MarkEntity.Papers;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;

namespace MarkFormsControl
{
    public class FlowLayoutPanelSelf : FlowLayoutPanel
    {
        const int controlDis = 5;
        const int thisDis = 20;
        int picWidth;
        int picHeight;
        int direction;
        int perReadCount;
        int maxWidth, maxHeight;

        bool visibleSelf;

        /// <summary>
        /// Row count, overwritten from ScanThumbCount on every rebuild.
        /// </summary>
        int maxPaperCount = 1;
        public void ChangeSize(Paper paper, int perReadCount, int maxWidth, int maxHeight)
        {
            // Both limits are stored after taking off the panel's own margin and the top and
            // bottom spacing.
            this.maxWidth = maxWidth = maxWidth - thisDis;
            this.maxHeight = maxHeight = maxHeight - controlDis * 2;
            this.perReadCount = perReadCount;
            // Direction 1 means horizontal pages, 2 vertical, and 0 unknown, which AddPic later
            // settles from the shape of the first image.
            if (paper.Count > 0)
            {
                var part0 = paper[0];
                if (part0.IsHorizontal)
                {
                    direction = 1;
                }
                else
                {
                    direction = 2;
                }
            }
            else
            {
                direction = 0;
            }
        }

        void rebuildBoxes()
        {
            maxPaperCount = MarkEntity.Constant.Global.ParaSys.ScanThumbCount;
            getSize();

            // For example, a picWidth of 395 and 2 per read give (395 + 5) * 2 + 20 = 820 pixels.
            Width = (picWidth + controlDis) * perReadCount + thisDis;
            var controls = Controls;
            // Every existing box is disposed and removed, so a fresh set of rows times per-read
            // boxes is created below.
            for (int i = controls.Count - 1; i > -1; i--)
            {
                controls[i].Dispose();
            }
            controls.Clear();

            foreach (Control c in controls)
            {
                if (c is PictureBox p)
                {
                    p.Width = picWidth;
                    p.Height = picHeight;
                }
            }
            for (int i = controls.Count; i < maxPaperCount * perReadCount; i++)
            {
                PictureBox pb = new PictureBox();
                pb.Width = picWidth;
                pb.Height = picHeight;
                controls.Add(pb);
            }
            for (int i = maxPaperCount * perReadCount; i < controls.Count; i++)
            {
                (controls[0] as PictureBox).Image.Dispose();
                controls.RemoveAt(0);
            }
        }

        private void getSize()
        {
            if (direction == 1)
            {
                // Example: maxHeight 590, 2 rows → 290 high, 406 wide; with 2 per row, 822 > 800,
                // so 395 wide and 282 high.
                picHeight = maxHeight / maxPaperCount - controlDis;
                picWidth = (int)(picHeight * 1.4);
                if ((picWidth + controlDis) * perReadCount > maxWidth)
                {
                    picWidth = maxWidth / perReadCount - controlDis;
                    picHeight = (int)(picWidth / 1.4);
                }
            }
            else
            {
                // In the portrait branch, a maxHeight of 590 and 2 rows give 295 high and 210
                // wide; with 3 per read and a maxWidth of 600, 645 > 600, so the box becomes 195
                // wide and 273 high.
                picHeight = maxHeight / maxPaperCount;
                picWidth = (int)(picHeight / 1.4);
                if ((picWidth + controlDis) * perReadCount > maxWidth)
                {
                    picWidth = maxWidth / perReadCount - controlDis;
                    picHeight = (int)(picWidth * 1.4);
                }
            }
        }
        /// <summary>
        /// 清除
        /// </summary>
        public void Clear()
        {
            // The boxes and their count are kept and only their bitmaps are released; clearing
            // visibleSelf makes the next AddPic rebuild.
            Visible = visibleSelf = false;
            Width = 100;
            foreach (var item in Controls)
            {
                if (item is PictureBox pb)
                {
                    if (pb.Image != null)
                    {
                        pb.Image.Dispose();
                        pb.Image = null;
                    }
                }
            }
        }
        public void AddPic(MatSelf[] readFile)
        {
            if (!visibleSelf)
            {
                // A first image that is wider than it is tall counts as horizontal.
                if (direction == 0 && readFile[0] != null && !readFile[0].IsEmpty)
                {
                    direction = readFile[0].Width > readFile[0].Height ? 1 : 2;
                }
                rebuildBoxes();
                Visible = visibleSelf = true;
            }

            SuspendLayout();
            var controls = Controls;
            for (int i = 0; i < readFile.Length; i++)
            {
                if (readFile[i] != null)
                {
                    PictureBox pb = controls[i] as PictureBox;

                    // The resized Mat is only needed until it is converted to a bitmap, so it is
                    // disposed right after, and the box's previous bitmap is disposed before it is
                    // replaced.
                    var thumb = Graphi.ResizeImage(readFile[i], picWidth, picHeight);

                    if (pb.Image != null)
                    {
                        pb.Image.Dispose();
                    }
                    pb.Image = thumb.ToBitmap(false);

                    thumb.Dispose();
                }
            }
            for (int i = 0; i < readFile.Length; i++)
            {
                if (readFile[i] != null)
                {
                    // For example, with 3 rows and 2 images, boxes 0 and 1 were filled; moving the
                    // first child to index 5 twice gives the order 2,3,4,5,0,1, so the new pair
                    // sits last and the next call fills the oldest boxes.
                    controls.SetChildIndex(controls[0], maxPaperCount * readFile.Length - 1);
                }
            }
            ResumeLayout();
        }
    }
}
