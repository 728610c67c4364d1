/*
 * Lets a user paste clipboard pictures onto a scanned page image and then burn them into that
 * image. Each pasted picture is kept with an Area that marks where it sits, in unscaled image
 * coordinates. Mouse clicks select among these areas, and painting draws each picture inside its
 * area's outline. Apply resizes every picture to its area, brightens it, copies it into ImageMat
 * and makes the result DisplayedImage, so ImageMat must already be set, for example by LoadImage.
 * After Apply or ClearArea the dictionary is empty and CurrentArea is null.
 */
using Emgu.CV;
using MarkBase.Entity;
using MarkEntity;
using MarkEntity.Drawing;
using MarkEntity.Papers;
using MarkEntity.Question;
using MarkEntity.Read;
using MarkFunction;
using MarkService;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MarkFormsControl
{
    public class MarkPictureBoxEdit : MarkPictureBoxMulti
    {
        /// <summary>
        /// Maps each pasted area to its picture; the pictures are disposed when ClearArea, Apply or
        /// RemoveCurrentImage removes them.
        /// </summary>
        private Dictionary<Area, System.Drawing.Image> images = new Dictionary<Area, System.Drawing.Image>();
        /// <summary>
        /// Position of the last mouse press, converted by PointNoScale, used as the centre for the
        /// next paste.
        /// </summary>
        System.Drawing.Point lastMousePoint;
        /// <summary>
        /// Set by Changed so that Apply still publishes ImageMat when nothing has been pasted.
        /// </summary>
        bool changed = false;
        public void Changed()
        {
            changed = true;
        }
        /// <summary>
        /// Drops every pasted picture without applying it, disposing each one.
        /// </summary>
        public void ClearArea()
        {
            foreach (var image in images.Values)
            {
                image.Dispose();
            }
            images.Clear();
            CurrentArea = null;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Control && e.KeyCode == Keys.V)
            {
                PastImage();
            }
        }
        public void PastImage()
        {
            // Under Mono the clipboard can report a picture that GetImage does not hand back, or fail to read
            // another program's picture: that is no picture.
            System.Drawing.Image image = null;
            try
            {
                image = Clipboard.ContainsImage() ? Clipboard.GetImage() : null;
            }
            catch (Exception)
            {
            }
            if (image != null)
            {
                // The picture is centred on the last click at its own pixel size.
                Area area = new Area(null, 0);
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(
                    lastMousePoint.X - image.Width / 2,
                    lastMousePoint.Y - image.Height / 2,
                    image.Width, image.Height);
                // A negative coordinate is replaced by 100, not 0: with the mouse at (50, 300) and
                // a 200 by 100 picture, X is 50 - 100 = -50 and becomes 100, while Y stays 300 -
                // 50 = 250.
                if (rect.X < 0)
                {
                    rect.X = 100;
                }
                if (rect.Y < 0)
                {
                    rect.Y = 100;
                }
                area.Rect = rect;
                images.Add(area, image);
                // The new area becomes CurrentArea and the only selected area.
                selectArea(area);
            }
            else
            {
                MessageBox.Show(FindForm(), "剪切板上没有图片。");
            }
        }
        void selectArea(Area newArea)
        {
            foreach (var entry in images)
            {
                entry.Key.Selected = false;
            }
            CurrentArea = newArea;
            if (newArea != null)
            {
                foreach (var entry in images)
                {
                    entry.Key.Selected = false;
                }
                newArea.Selected = true;
            }
            Invalidate();

        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Stored before base.OnMouseDown so that a later Ctrl+V centres on this press even
            // when the method returns early below.
            lastMousePoint = PointNoScale(e.Location);
            base.OnMouseDown(e);
            Focus();
            if (CurrentAction > 0)
            {
                return;
            }
            // With these cursors showing, the press is left to the base class and the selection is
            // not changed.
            if (Cursor == Cursors.SizeAll || Cursor == Cursors.SizeNWSE || Cursor == Cursors.Cross)
            {
                return;
            }
            // A press outside every area selects nothing and sets CurrentArea to null.
            Area area = selectByMouse(lastMousePoint);
            selectArea(area);
        }
        private Area selectByMouse(System.Drawing.Point newPoint)
        {
            List<Area> list = new List<Area>();
            foreach (var entry in images)
            {
                if (entry.Key.IsVisible(newPoint))
                {
                    list.Add(entry.Key);
                }
            }

            if (list.Count > 0)
            {
                // When pasted areas overlap at the point, ComparisonClass.CompareArea decides
                // which of them is chosen.
                list.Sort(new ComparisonClass().CompareArea);
                return list[0];
            }
            return null;
        }

        public override string LoadImage(ReadData rd, int rowIndex, int pageIndex, bool mustLoad)
        {
            // The page file is the local picture path with "_", the page index and ".jpg"
            // appended, so page 2 gives path_2.jpg.
            string imagePath = ReadFunc.GetLocalPicturePath(Constants.DataHelper, rd) + "_" + pageIndex.ToString() + ".jpg";
            ImageMat = new MatSelf(imagePath, paper.ScanPara.PixelDepthScan, paper.ScanPara.ScanSolution);
            return null;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            WinGraphics winGraphics = new WinGraphics(pe.Graphics);
            foreach (var entry in images)
            {
                entry.Key.Draw(winGraphics, null);
                var rect = entry.Key.Rect;
                // Shrinking by one pixel on each side keeps the picture inside the outline drawn
                // by Area.Draw.
                rect.Inflate(-1, -1);
                pe.Graphics.DrawImage(entry.Value, rect);
            }
        }
        public Mat getImage(Area area, System.Drawing.Image image, int channels)
        {
            System.Drawing.Bitmap bm = null;
            Mat original = null;
            try
            {
                bm = new System.Drawing.Bitmap(image);
                Mat mat = bm.ToMat();
                // A picture that already matches its area, such as 200 by 100 for a 200 by 100
                // area, is returned without resizing; otherwise it is scaled to the area's size
                // with linear interpolation.
                if (area.Rect.Size == mat.Size)
                {
                    return mat;
                }

                // From here on original owns the original Mat, so the finally block disposes it
                // if Resize throws; on success it is disposed twice, once here and once in
                // finally.
                original = mat;
                mat = new Mat();
                CvInvoke.Resize(original, mat, area.Rect.Size, 0, 0, Emgu.CV.CvEnum.Inter.Linear);
                original.Dispose();

                return mat;
            }
            catch
            {
                // Any failure while converting or resizing yields null instead of an exception.
                return null;
            }
            finally
            {
                if (bm != null)
                {
                    bm.Dispose();
                }
                if (original != null)
                {
                    original.Dispose();
                }
            }
        }
        public MatSelf Apply()
        {
            Mat img = null;
            try
            {
                // With nothing pasted and Changed never called, nothing is published and
                // DisplayedImage is left unchanged.
                if (images.Count == 0 && !changed)
                {
                    return null;
                }
                MatSelf cvMat = ImageMat;
                foreach (var entry in images)
                {
                    img = getImage(entry.Key, entry.Value, cvMat.NumberOfChannels);
                    MatSelf.Brightening(img);
                    // Each picture lands at its area's rectangle, which uses the same unscaled
                    // coordinates as the page.
                    MatSelf.CopyTo(img, cvMat, entry.Key.Rect);
                    img.Dispose();
                }
                DisplayedImage = cvMat;

                // Once they are composited, the pictures are disposed and forgotten because they
                // are now part of the page image.
                foreach (var entry in images)
                {
                    entry.Value.Dispose();
                }
                images.Clear();
                CurrentArea = null;

                Invalidate();

                return cvMat;
            }
            finally
            {
                if (img != null)
                {
                    img.Dispose();
                }
            }
        }
        public void RemoveCurrentImage()
        {
            if (!(CurrentArea is Area area))
            {
                return;
            }
            if (images.ContainsKey(area))
            {
                // Only the picture and its entry are removed; CurrentArea still refers to the
                // removed area.
                images[area].Dispose();
                images.Remove(area);
            }
            Invalidate();
        }
    }
}
