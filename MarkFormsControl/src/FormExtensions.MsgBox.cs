/*
 * Shows an information message box owned by the form.
 */
using System.Linq;
using System.Windows.Forms;

namespace MarkFormsControl
{
    public static partial class FormExtensions
    {
        /// <summary>
        /// 显示MessageBox, 多于一个参数时第一个为格式, 其余填入
        /// </summary>
        public static void MsgBox(this Form frm, params string[] msg)
        {
            // With several arguments the first is a format, so MsgBox("{0} of {1}", "2", "5")
            // shows "2 of 5"; a single argument is shown as is, braces included.
            var text = msg.Length == 1 ? msg[0] : string.Format(msg[0], msg.Skip(1).ToArray());
            MessageBox.Show(frm, text, "信息提示");
        }
    }
}
