/*
 * Shown for a page whose recognition is unfinished; the button runs the container's start-reading
 * handler.
 */
using System.Windows.Forms;

namespace MarkFormsControl.ErrorCorrection
{
    internal class CorrectionNotIden : CorrectionBase
    {
        private Button btnRead;
        private Label label1;

        public CorrectionNotIden()
        {
            InitializeComponent();
        }

        public override void Init(CorrectionControl container)
        {
            base.Init(container);
            // Clicking runs CorrectionControl's btnReadStart_Click directly.
            btnRead.Click += CorrectionControl.btnReadStart_Click;
        }

        private void InitializeComponent()
        {
            this.btnRead = new Button();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // btnRead
            // 
            this.btnRead.Image = Resource.ExamOk;
            this.btnRead.Location = new System.Drawing.Point(452, 26);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(203, 32);
            this.btnRead.TabIndex = 18;
            this.btnRead.Text = "完成识别(&A)";
            this.btnRead.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnRead.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(348, 17);
            this.label1.TabIndex = 20;
            this.label1.Text = "当前答题卡未完成识别，可单击完成识别按钮";
            // 
            // CorrectionNotIden
            // 
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnRead);
            this.Name = "CorrectionNotIden";
            this.Controls.SetChildIndex(this.btnRead, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
