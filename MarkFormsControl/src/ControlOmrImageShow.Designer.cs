namespace MarkFormsControl
{
    partial class ControlOmrImageShow
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.imgBox = new MarkFormsControl.MarkPictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.imgBox)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(0, 5);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(69, 19);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "label1";
            // 
            // imgBox
            // 
            this.imgBox.ClickToNotDraw = false;
            this.imgBox.CurrentAction = 0;
            this.imgBox.CurrentArea = null;
            this.imgBox.Location = new System.Drawing.Point(79, 0);
            this.imgBox.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.imgBox.MaxScale = 4D;
            this.imgBox.MinScaleAdjust = true;
            this.imgBox.Name = "imgBox";
            this.imgBox.NotDraw = false;
            this.imgBox.Size = new System.Drawing.Size(63, 28);
            this.imgBox.TabIndex = 1;
            this.imgBox.TabStop = false;
            // 
            // OmrImage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.imgBox);
            this.Controls.Add(this.lblTitle);
            this.Font = new System.Drawing.Font("宋体", 14F);
            this.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.Name = "OmrImage";
            this.Size = new System.Drawing.Size(176, 30);
            ((System.ComponentModel.ISupportInitialize)(this.imgBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private string title;   //标题
        private bool hasSetImage;   //是否已设置图片
        private bool customSet; //是否自定义图片
        private Emgu.CV.Mat image;
        public bool CustomSet { get => customSet; set => customSet = value; }
        public bool HasSetImage
        {
            get => hasSetImage; set => hasSetImage = value;
        }

        public string Title
        {
            get { return title; }
            set { title = value; lblTitle.Text = title; setSize(); }
        }
        public Emgu.CV.Mat Image
        {
            get { return image; }
            set { image = value; imgBox.DisplayedImage = image; setSize(); }
        }

        private System.Windows.Forms.Label lblTitle;
        private MarkPictureBox imgBox;
    }
}
