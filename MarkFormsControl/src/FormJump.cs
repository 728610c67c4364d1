/*
 * Builds the jump-settings dialog in code, laying out one check box per entry of Bits. Each box
 * keeps its bit in Tag, and it starts checked when that bit is set in the current CorrectJump. On
 * OK the checked tags are ORed into a fresh value, which replaces the in-memory setting and is
 * saved before the dialog closes with OK. Cancel closes without touching either.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MarkEntity.Constant;

namespace MarkFormsControl
{
    /// <summary>
    /// Chooses where Ctrl+arrow error navigation stops: one check box per CorrectJump bit (see
    /// CorrectionControl.canJumpTo); OK stores the bits in Global.ParaSys and with SysParaService.
    /// </summary>
    public class FormJump : Form
    {
        /// <summary>
        /// Key under which the combined bits are saved.
        /// </summary>
        internal const string ParaName = "CorrectJump";

        /// <summary>
        /// Display order, not bit order: the error stop comes first. Each bit appears once, so
        /// ORing the checked tags rebuilds the value; any CorrectJump bit not listed here is
        /// dropped on OK.
        /// </summary>
        internal static readonly (int Bit, string Text)[] Bits =
        {
            (32, "停在有识别错误的题目"),
            (1, "只停在当前选择的错误类型"),
            (2, "停在单独确认过的题目"),
            (4, "停在批量确认过的题目"),
            (8, "停在未填涂或条码为空的题目"),
            (16, "停在所有选项都填涂的题目"),
            (64, "停在识别结果不一致的题目"),
        };

        internal readonly CheckBox[] checkBoxes = new CheckBox[Bits.Length];
        internal readonly Button btnOk = new Button();
        private readonly Button btnCancel = new Button();

        public FormJump()
        {
            Text = "纠错跳转设置";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            // Height grows with the number of rows: 7 entries give 40 + 7 * 28 + 45 = 281 px.
            ClientSize = new Size(300, 40 + Bits.Length * 28 + 45);
            int jump = Global.ParaSys.CorrectJump;
            for (int i = 0; i < Bits.Length; i++)
            {
                // Boxes sit 28 px apart from y = 20. Tag holds the bit that btnOk_Click reads back
                // as an int.
                checkBoxes[i] = new CheckBox
                {
                    Text = Bits[i].Text,
                    Tag = Bits[i].Bit,
                    AutoSize = true,
                    Location = new Point(20, 20 + i * 28),
                    Checked = (jump & Bits[i].Bit) != 0,
                };
                Controls.Add(checkBoxes[i]);
            }
            // Under Mono the 12 px font leaves a button of the default 23 px height blank.
            btnOk.Size = btnCancel.Size = new Size(75, 32);
            btnOk.Text = "确定";
            // Both buttons sit 40 px above the bottom: 281 - 40 = 241, and being 32 high they end
            // at 273.
            btnOk.Location = new Point(100, ClientSize.Height - 40);
            btnOk.Click += btnOk_Click;
            btnCancel.Text = "取消";
            // As the CancelButton with DialogResult Cancel, Escape or a click closes the modal
            // dialog without saving.
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(190, ClientSize.Height - 40);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            // Enter runs btnOk_Click the same as a click.
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Starting from 0 clears every unchecked bit: checking only the first two boxes gives
            // 32 | 1 = 33.
            int jump = 0;
            foreach (var chk in checkBoxes)
            {
                if (chk.Checked)
                {
                    jump |= (int)chk.Tag;
                }
            }
            Global.ParaSys.CorrectJump = jump;
            // Saved after the in-memory update, so the running session and the stored setting get
            // the same value.
            MarkService.SysParaService.Save(ParaName, jump);
            // Setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }
    }
}
