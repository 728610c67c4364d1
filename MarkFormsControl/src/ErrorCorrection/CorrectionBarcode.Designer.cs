using ImageEngine.Function;
using MarkBase.Entity;
using MarkEntity.Constant;
using MarkEntity.Enums;
using MarkEntity.Papers;
using MarkEntity.Question;
using MarkEntity.Read;
using MarkFunction;
using static MarkService.Constants;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.ErrorCorrection
{
    partial class CorrectionBarcode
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
            this.btnSubmit = new System.Windows.Forms.Button();
            this.edtValue = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(201, 27);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(66, 32);
            this.btnSubmit.TabIndex = 7;
            this.btnSubmit.Text = "提交";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            // 
            // edtValue
            // 
            this.edtValue.Location = new System.Drawing.Point(104, 30);
            this.edtValue.Name = "edtValue";
            this.edtValue.Size = new System.Drawing.Size(90, 27);
            this.edtValue.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 17);
            this.label2.TabIndex = 5;
            this.label2.Text = "识别内容:";
            // 
            // CorrectionBarcode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.edtValue);
            this.Controls.Add(this.label2);
            this.Name = "CorrectionBarcode";
            this.Size = new System.Drawing.Size(970, 63);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.edtValue, 0);
            this.Controls.SetChildIndex(this.btnSubmit, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.Button btnSubmit;
        private System.Windows.Forms.TextBox edtValue;
        private System.Windows.Forms.Label label2;
    }
}
