namespace MarkFormsControl.ErrorCorrection
{
    partial class CorrectionBase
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
            this.lblOrField = new System.Windows.Forms.Label();
            this.lblErrorType = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblOrField
            // 
            this.lblOrField.AutoSize = true;
            this.lblOrField.Location = new System.Drawing.Point(13, 5);
            this.lblOrField.Name = "lblOrField";
            this.lblOrField.Size = new System.Drawing.Size(93, 17);
            this.lblOrField.TabIndex = 3;
            this.lblOrField.Text = "错误类型：";
            // 
            // lblErrorType
            // 
            this.lblErrorType.AutoSize = true;
            this.lblErrorType.Location = new System.Drawing.Point(113, 5);
            this.lblErrorType.Name = "lblErrorType";
            this.lblErrorType.Size = new System.Drawing.Size(76, 17);
            this.lblErrorType.TabIndex = 2;
            this.lblErrorType.Text = "试卷折角";
            // 
            // CorrectionBase
            // 
            this.Controls.Add(this.lblOrField);
            this.Controls.Add(this.lblErrorType);
            this.Font = new System.Drawing.Font("宋体", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.Name = "CorrectionBase";
            this.Size = new System.Drawing.Size(1078, 65);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        internal System.Windows.Forms.Label lblErrorType;
        internal System.Windows.Forms.Label lblOrField;

    }
}
