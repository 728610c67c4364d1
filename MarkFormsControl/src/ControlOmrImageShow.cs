/*
 * Shows a title label with an image box placed right after it, and resizes the whole control each
 * time the Title or Image property is set.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl
{
    public partial class ControlOmrImageShow : UserControl
    {
        public ControlOmrImageShow()
        {
            InitializeComponent();
        }
        public void setSize()
        {
            imgBox.Left = lblTitle.Left + lblTitle.Width;
            Size size = Size;
            if (image != null)
            {
                imgBox.Size = image.Size;
                size.Width = imgBox.Left + imgBox.Width;
                size.Height = image.Height;
            }
            else
            {
                // Without an image, the control ends 10 pixels past the label and keeps its
                // current height.
                size.Width = imgBox.Left + 10;
            }
            Size = size;
        }
    }
}
