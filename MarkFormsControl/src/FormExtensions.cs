/*
 * Extension methods that show error and confirmation message boxes owned by a form, then set the
 * form's DialogResult to None. When a helper runs inside the handler of a button whose
 * DialogResult would close a modal form, that reset keeps the form open after the box is
 * dismissed.
 */
using System.Windows.Forms;
using MarkBase.Result;

namespace MarkFormsControl
{
    /// <summary>
    /// Form扩展
    /// </summary>
    public static partial class FormExtensions
    {
        /// <summary>
        /// 显示MessageBox,只显示msg
        /// </summary>
        public static void MsgBox(this Form frm, ReturnRet rr)
        {
            // Only the message is passed on, as a one-element array, to the array overload.
            MsgBox(frm, new string[] { rr.Message });
        }

        /// <summary>
        /// 显示人为操作的错误信息
        /// </summary>
        public static void ShowError(this Form frm, ReturnRet rr)
        {
            // Nothing is shown for a disposed form.
            if (frm.IsDisposed)
            {
                return;
            }
            MessageBox.Show(frm, rr.Message, "错误信息提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            frm.DialogResult = DialogResult.None;
        }
        /// <summary>
        /// 显示人为操作的错误信息
        /// </summary>
        public static void ShowError(this Form frm, string msg)
        {
            if (frm.IsDisposed)
            {
                return;
            }
            MessageBox.Show(frm, msg, "错误信息提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            frm.DialogResult = DialogResult.None;
        }
        /// <summary>
        /// 显示人为操作的错误信息
        /// </summary>
        public static void ShowError(this Form frm, char retValue, string msg)
        {
            if (frm.IsDisposed)
            {
                return;
            }
            // Code '9' shows a fixed re-login message and closes the form instead of showing msg.
            if (retValue == '9')
            {
                MessageBox.Show(frm, "系统需要重新登录", "错误信息提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                frm.DialogResult = DialogResult.None;
                frm.Close();
            }
            else
            {
                MessageBox.Show(frm, msg, "错误信息提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                frm.DialogResult = DialogResult.None;
            }
        }
        /// <summary>
        /// 请求确认操作
        /// </summary>
        public static bool Confirm(this Form frm, string format, params string[] args)
        {
            // string.Format throws a FormatException when format refers to more placeholders than
            // args holds. OK returns true; Cancel returns false.
            var ret = MessageBox.Show(frm, string.Format(format, args), "请确认操作", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            frm.DialogResult = DialogResult.None;
            return ret == DialogResult.OK;
        }
        /// <summary>
        /// 请求确认操作
        /// </summary>
        public static bool ConfirmYN(this Form frm, string msg)
        {
            // A disposed form returns false without asking. Otherwise only Yes returns true.
            if (frm.IsDisposed)
            {
                return false;
            }
            var ret = MessageBox.Show(frm, msg, "请确认操作", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            frm.DialogResult = DialogResult.None;
            return ret == DialogResult.Yes;
        }
        /// <summary>
        /// 请求确认操作
        /// </summary>
        public static bool ConfirmYN(this Form frm, string format, params string[] args)
        {
            var ret = MessageBox.Show(frm, string.Format(format, args), "请确认操作", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            frm.DialogResult = DialogResult.None;
            return ret == DialogResult.Yes;
        }
    }
}
