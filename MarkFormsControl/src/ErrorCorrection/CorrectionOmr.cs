/*
 * Corrects a recognised filled-in answer. SetValue puts the uploaded block text in the box,
 * selected for retyping, and the submit button saves the box's text.
 */
using System;
using System.Windows.Forms;
using MarkBase.Entity;
using MarkEntity.Read;

namespace MarkFormsControl.ErrorCorrection
{
    internal class CorrectionOmr : CorrectionBase
    {
        private Label label2;
        private TextBox edtValue;
        private Button btnSubmit;
        private Label lblQindex;

        public CorrectionOmr()
        {
            InitializeComponent();
            edtValue.KeyPress += edtValue_KeyPress;
            // Places lblOrField directly after the question-number label.
            lblOrField.Left = lblQindex.Left + lblQindex.Width;
        }

        public override void SetValue(UploadData value)
        {
            // A null upload clears the box instead of throwing.
            edtValue.Text = value?.BlockString;
            edtValue.Focus();
            edtValue.SelectAll();
        }


        private void btnSubmit_Click(object sender, EventArgs e)
        {
            SaveUploadValue(edtValue.Text);
        }

        private void InitializeComponent()
        {
            this.label2 = new Label();
            this.edtValue = new TextBox();
            this.btnSubmit = new Button();
            this.lblQindex = new Label();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(93, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "填涂答案：";
            // 
            // edtValue
            // 
            this.edtValue.Location = new System.Drawing.Point(106, 30);
            this.edtValue.Name = "edtValue";
            this.edtValue.Size = new System.Drawing.Size(100, 27);
            this.edtValue.TabIndex = 3;
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(213, 27);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(73, 32);
            this.btnSubmit.TabIndex = 4;
            this.btnSubmit.Text = "提交";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new EventHandler(this.btnSubmit_Click);
            // 
            // lblQindex
            // 
            this.lblQindex.AutoSize = true;
            this.lblQindex.Location = new System.Drawing.Point(4, 5);
            this.lblQindex.Name = "lblQindex";
            this.lblQindex.Size = new System.Drawing.Size(59, 17);
            this.lblQindex.TabIndex = 5;
            this.lblQindex.Text = "题号：";
            // 
            // CorrectionOmr
            // 
            this.Controls.Add(this.lblQindex);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.edtValue);
            this.Controls.Add(this.label2);
            this.Name = "CorrectionOmr";
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.edtValue, 0);
            this.Controls.SetChildIndex(this.btnSubmit, 0);
            this.Controls.SetChildIndex(this.lblQindex, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
