/*
 * Provides a grid column for CustomProgressBarCell and exposes the bar color (green by default)
 * and the value format to the designer. The template is built while ProgressTextType still holds
 * its default 0, so its ValueType is string. Setting the type later changes only how cells paint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    public class CustomProgressBarColumn : DataGridViewColumn
    {
        private int progressTextType;
        private Color _progressBarColor = Color.Green;
        [System.ComponentModel.Description("修改此值可更改控件背景颜色")]
        [System.ComponentModel.Category("自定义属性")]
        public Color ProgressBarColor
        {
            get { return _progressBarColor; }
            set { _progressBarColor = value; }
        }
        [System.ComponentModel.Description("显示值的类型")]
        [System.ComponentModel.Category("自定义属性")]
        public int ProgressTextType
        {
            get { return progressTextType; }
            set { progressTextType = value; }
        }
        public CustomProgressBarColumn() : base(new CustomProgressBarCell())
        {
            this.CellTemplate = new CustomProgressBarCell(this);
        }
    }
}
