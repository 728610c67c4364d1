/*
 * Provides a correction panel with two buttons, one marking the current image as correct and one
 * deleting the current answer sheet, and attaches their Click handlers once the designer layout
 * has built them.
 */
namespace MarkFormsControl.ErrorCorrection
{
    using System.Drawing;
    using System.Windows.Forms;

    internal class CorrectionFolding : MarkFormsControl.ErrorCorrection.CorrectionBase
    {

        /// <summary>
        /// The btn remove error.
        /// </summary>
        private System.Windows.Forms.Button btnRemoveError;

        /// <summary>
        /// The btn delete.
        /// </summary>
        private System.Windows.Forms.Button btnDelete;

        /// <summary>
        /// Initializes a new instance of the <see cref= "CorrectionFolding" /> class.
        /// </summary>
        public CorrectionFolding()
        {


            this.InitializeComponent();


            // Handlers are attached after InitializeComponent because the button fields are null
            // until it creates them.
            this.btnDelete.Click += this.btnDelete_Click;
            this.btnRemoveError.Click += this.btnRemoveError_Click;
        }

        #region Component Designer generated code

        /// <summary>
        /// The initialize component.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnRemoveError = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.btnRemoveError.Image = Resource.ExamOk;
            this.btnRemoveError.Location = new System.Drawing.Point(9, 26);
            this.btnRemoveError.Name = "btnRemoveError";
            this.btnRemoveError.Size = new System.Drawing.Size(150, 32);
            this.btnRemoveError.TabIndex = 18;
            this.btnRemoveError.Text = "图片正确(&A)";
            this.btnRemoveError.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnRemoveError.UseVisualStyleBackColor = true;

            this.btnDelete.Image = Resource.ExamNo1;
            this.btnDelete.Location = new System.Drawing.Point(347, 26);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(195, 32);
            this.btnDelete.TabIndex = 19;
            this.btnDelete.Text = "删除当前答题卡(&D)";
            this.btnDelete.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnDelete.UseVisualStyleBackColor = true;

            this.Controls.Add(this.btnRemoveError);
            this.Controls.Add(this.btnDelete);
            this.Name = "CorrectionFolding";
            this.Controls.SetChildIndex(this.btnDelete, 0);
            this.Controls.SetChildIndex(this.btnRemoveError, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
