/*
 * Handles sheets with misplaced anchor marks: a red label asks the user to drag anchor points to
 * their real positions, at least two per page, and then press the manual-read button, which has
 * the containing CorrectionControl re-read the sheet; a second button deletes the current sheet.
 */
namespace MarkFormsControl.ErrorCorrection
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;


    internal class CorrectionMarkError : MarkFormsControl.ErrorCorrection.CorrectionBase
    {

        /// <summary>
        /// The btn delete.
        /// </summary>
        private System.Windows.Forms.Button btnDelete;

        /// <summary>
        /// The label 1.
        /// </summary>
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// The btn read.
        /// </summary>
        private System.Windows.Forms.Button btnRead;

        /// <summary>
        /// Initializes a new instance of the <see cref= "CorrectionMarkError" /> class.
        /// </summary>
        public CorrectionMarkError()
        {

            this.InitializeComponent();


            // Only the delete click is attached here; the read button's handler is attached inside
            // InitializeComponent.
            this.btnDelete.Click += this.btnDelete_Click;
        }






        /// <summary>
        /// The btn read_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnRead_Click(object sender, EventArgs e)
        {
            // Needs CorrectionControl assigned before the button is used.
            this.CorrectionControl.readCurrentPos();
        }

        #region Component Designer generated code

        /// <summary>
        /// The initialize component.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnDelete = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btnRead = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.btnDelete.Image = Resource.ExamNo1;
            this.btnDelete.Location = new System.Drawing.Point(680, 26);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(195, 32);
            this.btnDelete.TabIndex = 16;
            this.btnDelete.Text = "删除当前答题卡(&D)";
            this.btnDelete.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnDelete.UseVisualStyleBackColor = true;

            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(307, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(586, 17);
            this.label1.TabIndex = 17;
            this.label1.Text = "请移动定位点到实际的位置，然后单击手动识别（每页至少移动两个定位点）";

            this.btnRead.Image = Resource.ExamOk;
            this.btnRead.Location = new System.Drawing.Point(13, 30);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(195, 32);
            this.btnRead.TabIndex = 16;
            this.btnRead.Text = "手动识别";
            this.btnRead.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnRead.UseVisualStyleBackColor = true;
            this.btnRead.Click += new System.EventHandler(this.btnRead_Click);

            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnRead);
            this.Controls.Add(this.btnDelete);
            this.Name = "CorrectionMarkError";
            this.Controls.SetChildIndex(this.btnDelete, 0);
            this.Controls.SetChildIndex(this.btnRead, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
