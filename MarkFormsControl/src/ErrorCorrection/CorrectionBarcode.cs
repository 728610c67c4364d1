/*
 * Correction editor for barcode blocks. SetValue puts the block's recognized string into the text
 * box, focused and fully selected so it can be overtyped. The submit button, or Enter through the
 * base KeyPress handler, passes the text to the base save path, which writes the value back and
 * shows any error.
 */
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
using System.Windows.Forms;

namespace MarkFormsControl.ErrorCorrection
{
    /// <summary>
    /// 条码类型
    /// </summary>
    partial class CorrectionBarcode : CorrectionBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CorrectionBarcode()
        {
            InitializeComponent();
            // Enter uses the base handler, which saves through the same single-argument
            // SaveUploadValue as the submit button.
            this.edtValue.KeyPress += new KeyPressEventHandler(edtValue_KeyPress);
        }


        public override void SetValue(UploadData value)
        {
            // A null UploadData leaves the box empty instead of throwing.
            edtValue.Text = value?.BlockString;
            edtValue.Focus();
            edtValue.SelectAll();
        }

        /// <summary>
        /// 保存输入项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSubmit_Click(object sender, EventArgs e)
        {
            SaveUploadValue(edtValue.Text);
        }
    }
}
