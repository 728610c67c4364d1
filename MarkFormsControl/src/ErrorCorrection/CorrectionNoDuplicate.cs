/*
 * Resolves duplicate admission-number cases: SetUsers takes the clashing ReadData rows, finds each
 * row's admission-number area, crops that area from the row's scanned page and joins the crops
 * left to right into one strip shown in pic. Clicking a crop, or LoadData, which picks the first,
 * makes that row current in the shared CorrectionControl and in the embedded CorrectionNoError
 * editor, and loads its full page into the container's picture. MouseMove and Paint shade the
 * hovered and selected crops using the rectangles recorded in each Data while the strip was built.
 * Init, SetPaper and TestPaperId forward to the embedded editor so both stay in step.
 */
namespace MarkFormsControl.ErrorCorrection
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using Emgu.CV;
    using Emgu.CV.CvEnum;
    using Emgu.CV.Structure;

    using MarkBase;
    using MarkBase.Entity;

    using MarkEntity;
    using MarkEntity.Papers;
    using MarkEntity.Question;
    using MarkEntity.Read;

    using MarkFunction;

    using MarkService;


    public class CorrectionNoDuplicate : MarkFormsControl.ErrorCorrection.CorrectionBase
    {

        /// <summary>
        /// 当前切换的数据
        /// </summary>
        private Data currentData;


        /// <summary>
        /// 当前鼠标覆盖的的图片
        /// </summary>
        private Data currentDataOver;


        /// <summary>
        /// 图片的高度
        /// </summary>
        private int imageHeight;


        /// <summary>
        /// 准考证号列表
        /// </summary>
        private List<Data> readDatas = new List<Data>();

        /// <summary>
        /// 准考证号之间的距离
        /// </summary>
        private int picDis = 10;

        /// <summary>
        /// The brush.
        /// </summary>
        private SolidBrush brush = new SolidBrush(Color.FromArgb(50, Color.Blue));

        /// <summary>
        /// The brush over.
        /// </summary>
        private SolidBrush brushOver = new SolidBrush(Color.FromArgb(10, Color.Blue));

        /// <summary>
        /// The btn delete.
        /// </summary>
        private Button btnDelete;

        /// <summary>
        /// The no error.
        /// </summary>
        private CorrectionNoError corrNo;

        /// <summary>
        /// The pic.
        /// </summary>
        private MarkPictureBox pic;

        /// <summary>
        /// Initializes a new instance of the <see cref= "CorrectionNoDuplicate" /> class.
        /// </summary>
        public CorrectionNoDuplicate()
        {
            this.InitializeComponent();
            // Stores the designer-set height, 214 pixels, in controlHeight.
            this.controlHeight = this.Size.Height;
            // corrNo fills the panel, so btnDelete is moved into corrNo's own controls and placed
            // at 780,28 on top of it.
            this.corrNo.Dock = DockStyle.Fill;
            this.btnDelete.Click += this.btnDelete_Click;
            this.corrNo.Controls.Add(this.btnDelete);
            this.btnDelete.Location = new Point(780, 28);

            // pic is 145 high, so crops are fitted into 143 rows.
            this.imageHeight = this.pic.Height - 2;
            // Click selects a crop, MouseMove tracks the hovered one, and Paint shades both.
            this.pic.Click += this.pic_Click;

            this.pic.Paint += this.pic_Paint;
            this.pic.MouseMove += this.pic_MouseMove;
        }




        /// <summary>
        /// The init.
        /// </summary>
        /// <param name="container">
        /// The container.
        /// </param>
        public override void Init(CorrectionControl container)
        {
            // The embedded CorrectionNoError is initialised with the same container and its
            // CorrectionControl is set explicitly, so both panels share one container.
            base.Init(container);
            this.corrNo.Init(container);
            this.corrNo.Visible = true;
            this.corrNo.CorrectionControl = container;
        }


        /// <summary>
        /// The set paper.
        /// </summary>
        /// <param name="paper">
        /// The paper.
        /// </param>
        public override void SetPaper(Paper paper)
        {
            // Paper is forwarded so the embedded editor works on the same paper.
            base.SetPaper(paper);
            this.corrNo.SetPaper(paper);
        }


        /// <summary>
        /// 试卷编号
        /// </summary>
        public override long TestPaperId
        {
            get
            {
                return base.TestPaperId;
            }
            set
            {
                // The setter keeps the embedded editor's TestPaperId equal to this one.
                base.TestPaperId = value;
                this.corrNo.TestPaperId = value;
            }
        }

        /// <summary>
        /// The set value.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public override void SetValue(ReadData value)
        {
        }

        /// <summary>
        /// The set users.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        public void SetUsers(List<ReadData> list)
        {
            // Order matters: Data entries are built first, loadImage then lays them out and fills
            // each rect used for hit-testing, and only then is the first row selected.
            readDatas.Clear();
            foreach (var data in list)
            {
                readDatas.Add(this.getUserBlockByRow(data));
            }
            this.loadImage();
            // Clearing currentData drops a selection that pointed into the old list.
            currentData = null;
            this.LoadData();
        }




        /// <summary>
        /// The loadimage.
        /// </summary>
        private void loadImage()
        {
            // The old strip is cleared first, so any failure below leaves pic empty because the
            // catch swallows the exception.
            this.pic.DisplayedImage = null;
            MatSelf img = null, mat;
            var paper = CorrectionControl.Paper;
            var images = new List<MatSelf>(readDatas.Count);
            try
            {
                foreach (var data in readDatas)
                {
                    var rect = data.Area.Rect;
                    // Uses the block position recorded for this row when it has an answer for the
                    // area's block, otherwise the area's template position.
                    if (data.readData.AnswersObj.ContainsKey(data.Area.BlockCode))
                    {
                        var answer = data.readData.AnswersObj[data.Area.BlockCode];
                        rect.X = (int)answer.blockPosX;
                        rect.Y = (int)answer.blockPosY;
                    }
                    // The low bit of PartIndex picks the page image file: PartIndex 3 gives the
                    // suffix _1.jpg, PartIndex 2 gives _0.jpg.
                    img = new MatSelf(
                        ReadFunc.GetLocalPicturePath(MarkService.Constants.DataHelper, data.readData) + "_" +
                        (data.Area.Part.PartIndex & 1) + ".jpg", paper.ScanPara.PixelDepthScan,
                        paper.ScanPara.ScanSolution);
                    // The crop is taken and the full page image released at once, so only crops
                    // stay in memory.
                    mat = new MatSelf(img, rect);
                    img.Dispose();
                    // Crops are only shrunk: a 286-high crop with imageHeight 143 gets ratio 0.5,
                    // while a 100-high crop keeps ratio 1.
                    double ratio = 1d;
                    if (rect.Height > imageHeight)
                    {
                        ratio = imageHeight / (double)rect.Height;
                    }
                    mat.Resize(ratio);
                    images.Add(mat);
                }

                // Starting at -picDis counts one gap fewer than crops: widths 100, 120 and 80 give
                // -10+110+130+90 = 320.
                var totalWidth = -picDis;
                for (int i = 0; i < readDatas.Count; i++)
                {
                    totalWidth = totalWidth + picDis + images[i].Width;
                }

                // One-channel 8-bit canvas, filled white, that holds every crop side by side.
                mat = new MatSelf(imageHeight, totalWidth, DepthType.Cv8U, 1);
                mat.SetTo(new MCvScalar(255, 255, 255));

                int x = 0;
                for (int i = 0; i < readDatas.Count; i++)
                {
                    var data = readDatas[i];
                    Size size = images[i].Size;
                    // data.rect spans the full strip height so a click anywhere in the column hits
                    // it, while the copy target is centred: a 100-high crop lands at Y =
                    // (143-100)/2 = 21.
                    data.rect = new Rectangle(x, 0, size.Width, imageHeight);
                    Rectangle rect = data.rect;
                    rect.Height = size.Height;
                    rect.Y = (imageHeight - rect.Height) / 2;
                    images[i].CopyTo(mat, rect);
                    x += size.Width + picDis;
                    // Each crop is disposed and its slot nulled so the finally block does not
                    // dispose it again.
                    images[i].Dispose();
                    images[i] = null;
                }
                this.pic.DisplayedImage = mat;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (img != null)
                {
                    img.Dispose();
                }
                // Releases whatever crops remain when the loop stopped on an exception.
                foreach (var m in images)
                {
                    if (m != null)
                    {
                        m.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The getuserblockrow.
        /// </summary>
        /// <param name="readData">
        /// The read data.
        /// </param>
        /// <returns>
        /// The <see cref="Data"/>.
        /// </returns>
        private Data getUserBlockByRow(ReadData readData)
        {
            // Looks only at parts on the row's own page, indexed by PageIndex.
            var page = this.CorrectionControl.Paper.PaperSheet[readData.PageIndex];
            Data data = null;
            AreaRead areaRead = null;
            foreach (Part part in page)
            {
                if (part.AreasUserCode != null)
                {
                    foreach (var area in part.AreasUserCode)
                    {
                        // The first admission-number area on the page is remembered as the
                        // fallback.
                        if (areaRead == null)
                        {
                            areaRead = area;
                        }
                        if (readData.AnswersObj.ContainsKey(area.BlockCode))
                        {
                            var answer = readData.AnswersObj[area.BlockCode];
                            // The first area whose answer has isIdentity set wins; both loops stop
                            // there.
                            if (answer.isIdentity)
                            {
                                data = new Data(area, answer, readData);
                                break;
                            }
                        }
                    }
                    if (data != null)
                    {
                        break;
                    }
                }
            }
            // Without an identity answer the row uses the fallback area and a null upload.
            if (data == null)
            {
                data = new Data(areaRead, null, readData);
            }
            return data;
        }

        /// <summary>
        /// The pic_ mouse move.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void pic_MouseMove(object sender, MouseEventArgs e)
        {
            // Hover is reset on every move, so leaving all crops clears the highlight.
            currentDataOver = null;
            // Converts the mouse position with PointNoScale before comparing it with data.rect,
            // which is in strip pixels.
            var p = this.pic.PointNoScale(e.Location);
            foreach (var data in readDatas)
            {
                if (data.rect.Contains(p))
                {
                    currentDataOver = data;
                    this.pic.Cursor = Cursors.Hand;
                    break;
                }
            }
            // Repaints on every move to update the shading.
            this.pic.Invalidate();
        }

        /// <summary>
        /// The pic_ paint.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void pic_Paint(object sender, PaintEventArgs e)
        {
            foreach (var data in readDatas)
            {
                // Selection wins over hover: the selected crop gets alpha 50, the hovered one
                // alpha 10.
                if (currentData == data)
                {
                    e.Graphics.FillRectangle(brush, data.rect);
                }
                else if (currentDataOver == data)
                {
                    e.Graphics.FillRectangle(brushOver, data.rect);
                }
            }
        }

        /// <summary>
        /// The pic_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void pic_Click(object sender, EventArgs e)
        {
            // The selection is cleared first, so a click between crops or a non-mouse click leaves
            // nothing selected.
            currentData = null;
            var me = e as MouseEventArgs;
            if (me == null)
            {
                return;
            }
            var p = this.pic.PointNoScale(me.Location);
            foreach (var data in readDatas)
            {
                // Crop rects do not overlap, since each starts picDis after the previous one ends,
                // so at most one row loads.
                if (data.rect.Contains(p))
                {
                    this.loadData(data);
                    this.pic.Invalidate();
                }
            }
        }


        /// <summary>
        /// The load data.
        /// </summary>
        public void LoadData()
        {
            // An empty list returns without touching CorrectionControl.
            if (readDatas.Count == 0)
            {
                return;
            }
            this.loadData(readDatas[0]);
        }

        /// <summary>
        /// The load data.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        private void loadData(Data data)
        {
            // Makes the row current in three places, the grid selection, the embedded editor and
            // CorrectionControl, then loads its full page into the container's picture, which must
            // be a MarkPictureBoxMulti or the cast throws.
            currentData = data;
            this.CorrectionControl.datas.SelectedItem = data.readData;
            // upload is null for rows without an identity answer and is passed on as is.
            this.corrNo.SetValue(data.upload);
            this.CorrectionControl.currentReadData = this.corrNo.currentReadData = data.readData;
            this.CorrectionControl.currentUploadData = this.corrNo.currentUploadData = data.upload;
            ((MarkPictureBoxMulti)this.CorrectionControl.pic).LoadImage(data.readData, -1, -1, true);
        }



        #region Component Designer generated code

        /// <summary>
        /// The initialize component.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnDelete = new System.Windows.Forms.Button();
            this.corrNo = new MarkFormsControl.ErrorCorrection.CorrectionNoError();
            this.pic = new MarkFormsControl.MarkPictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
            this.SuspendLayout();

            this.btnDelete.Image = Resource.ExamNo1;
            this.btnDelete.Location = new System.Drawing.Point(487, 19);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(168, 32);
            this.btnDelete.TabIndex = 15;
            this.btnDelete.Text = "删除当前答题卡";
            this.btnDelete.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnDelete.UseVisualStyleBackColor = true;

            this.corrNo.CurrentReadData = null;
            this.corrNo.Font = new System.Drawing.Font("宋体", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.corrNo.Location = new System.Drawing.Point(-3, 151);
            this.corrNo.Name = "correctionNoError1";
            this.corrNo.Size = new System.Drawing.Size(1078, 65);
            this.corrNo.TabIndex = 17;
            this.corrNo.TestPaperId = ((long)(0));

            this.pic.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pic.ClickToNotDraw = false;
            this.pic.CurrentAction = MarkBase.MouseAction.None;
            this.pic.CurrentArea = null;
            this.pic.Dock = System.Windows.Forms.DockStyle.Top;
            this.pic.EnterActive = false;
            this.pic.Location = new System.Drawing.Point(0, 0);
            this.pic.MaxScale = 4D;
            this.pic.MinScaleAdjust = true;
            this.pic.MinSize = new System.Drawing.Size(0, 0);
            this.pic.Name = "markPictureBox1";
            this.pic.NotDraw = false;
            this.pic.Size = new System.Drawing.Size(1078, 145);
            this.pic.TabIndex = 0;
            this.pic.TabStop = false;

            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.corrNo);
            this.Controls.Add(this.pic);
            this.Name = "CorrectionNoDuplicate";
            this.Size = new System.Drawing.Size(1078, 214);
            this.Controls.SetChildIndex(this.pic, 0);
            this.Controls.SetChildIndex(this.corrNo, 0);
            this.Controls.SetChildIndex(this.btnDelete, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// The data.
        /// </summary>
        private class Data
        {
            /// <summary>
            /// The area.
            /// </summary>
            internal AreaRead Area;

            /// <summary>
            /// The upload.
            /// </summary>
            internal UploadData upload;

            /// <summary>
            /// The read data.
            /// </summary>
            internal ReadData readData;

            /// <summary>
            /// The rect.
            /// </summary>
            internal Rectangle rect;

            /// <summary>
            /// Initializes a new instance of the <see cref="Data"/> class.
            /// </summary>
            /// <param name="area">
            /// The area.
            /// </param>
            /// <param name="upload">
            /// The upload.
            /// </param>
            /// <param name="readData">
            /// The read data.
            /// </param>
            internal Data(AreaRead area, UploadData upload, ReadData readData)
            {
                // rect stays empty until loadImage lays out the strip; upload may be null.
                this.Area = area;
                this.upload = upload;
                this.readData = readData;
            }
        }
    }
}
