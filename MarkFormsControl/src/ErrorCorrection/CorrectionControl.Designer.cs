namespace MarkFormsControl.ErrorCorrection
{
    partial class CorrectionControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CorrectionControl));
            this.tsCorrectTop = new System.Windows.Forms.ToolStrip();
            this.tsbForcePass = new System.Windows.Forms.ToolStripButton();
            this.tsbReadCurPos = new System.Windows.Forms.ToolStripButton();
            this.tsbGoRule = new System.Windows.Forms.ToolStripButton();
            this.tsmSetEmpty = new System.Windows.Forms.ToolStripButton();
            this.tsbHorizontal = new System.Windows.Forms.ToolStripButton();
            this.tsbGoBack = new System.Windows.Forms.ToolStripButton();
            this.autoMenu = new MarkFormsControl.Menu.AutocompleteMenu();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.tsCorrectTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsCorrectTop
            // 
            this.tsCorrectTop.AutoSize = false;
            this.tsCorrectTop.Dock = System.Windows.Forms.DockStyle.Right;
            this.tsCorrectTop.GripMargin = new System.Windows.Forms.Padding(0);
            this.tsCorrectTop.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsCorrectTop.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbForcePass,
            this.tsbReadCurPos,
            this.tsbGoRule,
            this.tsmSetEmpty,
            this.tsbHorizontal,
            this.tsbGoBack});
            this.tsCorrectTop.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.tsCorrectTop.Location = new System.Drawing.Point(983, 0);
            this.tsCorrectTop.Name = "tsCorrectTop";
            this.tsCorrectTop.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.tsCorrectTop.Size = new System.Drawing.Size(185, 222);
            this.tsCorrectTop.TabIndex = 7;
            this.tsCorrectTop.Text = "toolStrip4";
            // 
            // tsbForcePass
            // 
            this.tsbForcePass.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbForcePass.Name = "tsbForcePass";
            this.tsbForcePass.Size = new System.Drawing.Size(60, 21);
            this.tsbForcePass.Text = "批量确认";
            this.tsbForcePass.Click += new System.EventHandler(this.tsbForcePass_Click);
            // 
            // tsbReadCurPos
            // 
            this.tsbReadCurPos.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbReadCurPos.Image = ((System.Drawing.Image)(resources.GetObject("tsbReadCurPos.Image")));
            this.tsbReadCurPos.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbReadCurPos.Name = "tsbReadCurPos";
            this.tsbReadCurPos.Size = new System.Drawing.Size(60, 21);
            this.tsbReadCurPos.Text = "手动识别";
            // 
            // tsbGoRule
            // 
            this.tsbGoRule.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbGoRule.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbGoRule.Name = "tsbGoRule";
            this.tsbGoRule.Size = new System.Drawing.Size(36, 21);
            this.tsbGoRule.Text = "跳转";
            this.tsbGoRule.Click += new System.EventHandler(this.tsbGoRule_Click);
            // 
            // tsmSetEmpty
            // 
            this.tsmSetEmpty.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmSetEmpty.Image = ((System.Drawing.Image)(resources.GetObject("tsmSetEmpty.Image")));
            this.tsmSetEmpty.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsmSetEmpty.Name = "tsmSetEmpty";
            this.tsmSetEmpty.Size = new System.Drawing.Size(60, 21);
            this.tsmSetEmpty.Text = "设空白卷";
            this.tsmSetEmpty.Click += new System.EventHandler(this.tsmSetEmpty_Click);
            // 
            // tsbHorizontal
            // 
            this.tsbHorizontal.CheckOnClick = true;
            this.tsbHorizontal.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbHorizontal.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbHorizontal.Name = "tsbHorizontal";
            this.tsbHorizontal.Size = new System.Drawing.Size(60, 21);
            this.tsbHorizontal.Text = "水平图片";
            this.tsbHorizontal.Click += new System.EventHandler(this.tsbHorizontal_Click);
            // 
            // tsbGoBack
            // 
            this.tsbGoBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbGoBack.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbGoBack.Name = "tsbGoBack";
            this.tsbGoBack.Size = new System.Drawing.Size(36, 21);
            this.tsbGoBack.Text = "回退";
            this.tsbGoBack.Click += new System.EventHandler(this.tsbGoBack_Click);
            // 
            // autoMenu
            // 
            this.autoMenu.AppearInterval = 50;
            this.autoMenu.ClickSelected = true;
            this.autoMenu.Colors = null;
            this.autoMenu.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.autoMenu.ImageList = null;
            this.autoMenu.IsEnterShowEmpty = false;
            this.autoMenu.Items = new string[0];
            this.autoMenu.MaximumSize = new System.Drawing.Size(260, 300);
            this.autoMenu.TargetControlWrapper = null;
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitter1.Location = new System.Drawing.Point(980, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 222);
            this.splitter1.TabIndex = 8;
            this.splitter1.TabStop = false;
            // 
            // CorrectionControl
            // 
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.tsCorrectTop);
            this.Name = "CorrectionControl";
            this.Size = new System.Drawing.Size(1168, 222);
            this.tsCorrectTop.ResumeLayout(false);
            this.tsCorrectTop.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.ToolStrip tsCorrectTop;
        private System.Windows.Forms.ToolStripButton tsbForcePass;
        public MarkFormsControl.Menu.AutocompleteMenu autoMenu;
        private System.Windows.Forms.ToolStripButton tsmSetEmpty;
        private System.Windows.Forms.ToolStripButton tsbHorizontal;
        public System.Windows.Forms.ToolStripButton tsbReadCurPos;
        public System.Windows.Forms.ToolStripButton tsbGoRule;
        public System.Windows.Forms.ToolStripButton tsbGoBack;
        private System.Windows.Forms.Splitter splitter1;
    }
}
