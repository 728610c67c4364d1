namespace SysUp
{
	partial class FormUpdate
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUpdate));
			this.pic = new System.Windows.Forms.PictureBox();
			this.lblUrl = new System.Windows.Forms.Label();
			this.txtUrl = new System.Windows.Forms.TextBox();
			this.btnStart = new System.Windows.Forms.Button();
			this.pnlStep1 = new System.Windows.Forms.Panel();
			this.pnlStep2 = new System.Windows.Forms.Panel();
			this.bar = new System.Windows.Forms.ProgressBar();
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.colFileName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colStatus = new SysUp.FileStatusTextBoxColumn();
			this.colFileTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.btnResume = new System.Windows.Forms.Button();
			this.btnStop = new System.Windows.Forms.Button();
			this.btnFinish = new System.Windows.Forms.Button();
			this.btnPre = new System.Windows.Forms.Button();
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.lblMessage = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
			this.pnlStep1.SuspendLayout();
			this.pnlStep2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.SuspendLayout();
			// 
			// pic
			// 
			this.pic.Image = ((System.Drawing.Image)(resources.GetObject("pic.Image")));
			this.pic.Location = new System.Drawing.Point(12, 16);
			this.pic.Name = "pic";
			this.pic.Size = new System.Drawing.Size(117, 231);
			this.pic.TabIndex = 0;
			this.pic.TabStop = false;
			this.pic.DoubleClick += new System.EventHandler(this.pic_DoubleClick);
			// 
			// lblUrl
			// 
			this.lblUrl.AutoSize = true;
			this.lblUrl.Location = new System.Drawing.Point(5, 18);
			this.lblUrl.Name = "lblUrl";
			this.lblUrl.Size = new System.Drawing.Size(80, 17);
			this.lblUrl.TabIndex = 2;
			this.lblUrl.Text = "服务器地址：";
			// 
			// txtUrl
			// 
			this.txtUrl.Location = new System.Drawing.Point(3, 38);
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.Size = new System.Drawing.Size(462, 23);
			this.txtUrl.TabIndex = 3;
			// 
			// btnStart
			// 
			this.btnStart.Location = new System.Drawing.Point(137, 67);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(187, 51);
			this.btnStart.TabIndex = 4;
			this.btnStart.Text = "开始升级";
			this.btnStart.UseVisualStyleBackColor = true;
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// pnlStep1
			// 
			this.pnlStep1.Controls.Add(this.btnStart);
			this.pnlStep1.Controls.Add(this.txtUrl);
			this.pnlStep1.Controls.Add(this.lblUrl);
			this.pnlStep1.Location = new System.Drawing.Point(135, 272);
			this.pnlStep1.Name = "pnlStep1";
			this.pnlStep1.Size = new System.Drawing.Size(471, 227);
			this.pnlStep1.TabIndex = 5;
			// 
			// pnlStep2
			// 
			this.pnlStep2.Controls.Add(this.bar);
			this.pnlStep2.Controls.Add(this.dataGridView1);
			this.pnlStep2.Controls.Add(this.btnResume);
			this.pnlStep2.Controls.Add(this.btnStop);
			this.pnlStep2.Controls.Add(this.btnFinish);
			this.pnlStep2.Controls.Add(this.btnPre);
			this.pnlStep2.Location = new System.Drawing.Point(135, 21);
			this.pnlStep2.Name = "pnlStep2";
			this.pnlStep2.Size = new System.Drawing.Size(471, 231);
			this.pnlStep2.TabIndex = 5;
			// 
			// bar
			// 
			this.bar.Dock = System.Windows.Forms.DockStyle.Top;
			this.bar.Location = new System.Drawing.Point(0, 179);
			this.bar.Name = "bar";
			this.bar.Size = new System.Drawing.Size(471, 10);
			this.bar.TabIndex = 6;
			// 
			// dataGridView1
			// 
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AllowUserToDeleteRows = false;
			this.dataGridView1.AllowUserToResizeRows = false;
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colFileName,
            this.colStatus,
            this.colFileTime});
			this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Top;
			this.dataGridView1.Location = new System.Drawing.Point(0, 0);
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.RowHeadersWidth = 11;
			this.dataGridView1.RowTemplate.Height = 25;
			this.dataGridView1.Size = new System.Drawing.Size(471, 179);
			this.dataGridView1.TabIndex = 5;
			// 
			// colFileName
			// 
			this.colFileName.DataPropertyName = "fileName";
			this.colFileName.HeaderText = "文件名";
			this.colFileName.Name = "colFileName";
			this.colFileName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.colFileName.Width = 200;
			// 
			// colStatus
			// 
			this.colStatus.HeaderText = "状态";
			this.colStatus.Name = "colStatus";
			this.colStatus.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.colStatus.Width = 90;
			// 
			// colFileTime
			// 
			this.colFileTime.DataPropertyName = "datetime";
			this.colFileTime.HeaderText = "修改时间";
			this.colFileTime.Name = "colFileTime";
			this.colFileTime.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.colFileTime.Width = 90;
			// 
			// btnResume
			// 
			this.btnResume.Location = new System.Drawing.Point(283, 195);
			this.btnResume.Name = "btnResume";
			this.btnResume.Size = new System.Drawing.Size(105, 31);
			this.btnResume.TabIndex = 4;
			this.btnResume.Text = "继续下载";
			this.btnResume.UseVisualStyleBackColor = true;
			this.btnResume.Click += new System.EventHandler(this.btnResume_Click);
			// 
			// btnStop
			// 
			this.btnStop.Location = new System.Drawing.Point(360, 195);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(105, 31);
			this.btnStop.TabIndex = 4;
			this.btnStop.Text = "中断下载";
			this.btnStop.UseVisualStyleBackColor = true;
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// btnFinish
			// 
			this.btnFinish.Location = new System.Drawing.Point(182, 195);
			this.btnFinish.Name = "btnFinish";
			this.btnFinish.Size = new System.Drawing.Size(105, 31);
			this.btnFinish.TabIndex = 4;
			this.btnFinish.Text = "完成升级";
			this.btnFinish.UseVisualStyleBackColor = true;
			this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
			// 
			// btnPre
			// 
			this.btnPre.Location = new System.Drawing.Point(4, 195);
			this.btnPre.Name = "btnPre";
			this.btnPre.Size = new System.Drawing.Size(105, 31);
			this.btnPre.TabIndex = 4;
			this.btnPre.Text = "上一步";
			this.btnPre.UseVisualStyleBackColor = true;
			this.btnPre.Click += new System.EventHandler(this.btnPre_Click);
			// 
			// txtMessage
			// 
			this.txtMessage.BackColor = System.Drawing.SystemColors.Window;
			this.txtMessage.ForeColor = System.Drawing.Color.Red;
			this.txtMessage.Location = new System.Drawing.Point(7, 505);
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.ReadOnly = true;
			this.txtMessage.Size = new System.Drawing.Size(599, 153);
			this.txtMessage.TabIndex = 7;
			// 
			// lblMessage
			// 
			this.lblMessage.AutoSize = true;
			this.lblMessage.Location = new System.Drawing.Point(135, 1);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(56, 17);
			this.lblMessage.TabIndex = 2;
			this.lblMessage.Text = "操作信息";
			// 
			// FormUpdate
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(612, 669);
			this.Controls.Add(this.pnlStep1);
			this.Controls.Add(this.txtMessage);
			this.Controls.Add(this.pnlStep2);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.pic);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormUpdate";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Form1";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormUpdate_FormClosing);
			this.Load += new System.EventHandler(this.FormUpdate_Load);
			((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
			this.pnlStep1.ResumeLayout(false);
			this.pnlStep1.PerformLayout();
			this.pnlStep2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.PictureBox pic;
		private System.Windows.Forms.Label lblUrl;
		private System.Windows.Forms.TextBox txtUrl;
		private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.Panel pnlStep1;
		private System.Windows.Forms.Panel pnlStep2;
		private System.Windows.Forms.Button btnPre;
		private System.Windows.Forms.DataGridView dataGridView1;
		private System.Windows.Forms.TextBox txtMessage;
		private System.Windows.Forms.ProgressBar bar;
		private System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.Button btnFinish;
		private System.Windows.Forms.Button btnResume;
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.DataGridViewTextBoxColumn colFileName;
		private FileStatusTextBoxColumn colStatus;
		private System.Windows.Forms.DataGridViewTextBoxColumn colFileTime;
	}
}
