/*
 * Shows a red hint telling the user to click an option to toggle its recognition result, plus a
 * button that confirms the whole page through the containing CorrectionControl. Its click handler
 * is attached inside InitializeComponent, so the constructor only runs the designer code.
 */
namespace MarkFormsControl.ErrorCorrection
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;


    internal class CorrectionHandwrites : MarkFormsControl.ErrorCorrection.CorrectionBase
    {

        /// <summary>
        /// The label 1.
        /// </summary>
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// The btn submit.
        /// </summary>
        private System.Windows.Forms.Button btnSubmit;

        /// <summary>
        /// Initializes a new instance of the <see cref= "CorrectionHandwrites" /> class.
        /// </summary>
        public CorrectionHandwrites()
        {


            this.InitializeComponent();

        }




        /// <summary>
        /// The btn submit_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnSubmit_Click(object sender, EventArgs e)
        {
            // Requires CorrectionControl to be assigned before any click; the value 11 is passed
            // through unchanged.
            this.CorrectionControl.correctSubmits(11);
        }

        #region Component Designer generated code

        /// <summary>
        /// The initialize component.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.btnSubmit = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(13, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(348, 17);
            this.label1.TabIndex = 7;
            this.label1.Text = "使用方法：在对应的选项上单击切换识别结果";

            this.btnSubmit.Location = new System.Drawing.Point(13, 33);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(128, 32);
            this.btnSubmit.TabIndex = 8;
            this.btnSubmit.Text = "确认本页";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);

            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.label1);
            this.Name = "CorrectionHandwrites";
            this.Size = new System.Drawing.Size(1078, 95);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.btnSubmit, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
