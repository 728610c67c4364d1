using System.Drawing;
using System.Resources;

namespace MarkFormsControl
{
    /// <summary>
    /// Button images of the correction views, read from Resource.resx (blank placeholders).
    /// </summary>
    internal class Resource
    {
        private static readonly ResourceManager resourceMan = new ResourceManager("MarkFormsControl.Resource", typeof(Resource).Assembly);

        internal static Bitmap ExamOk => (Bitmap)resourceMan.GetObject("ExamOk");

        internal static Bitmap ExamNo1 => (Bitmap)resourceMan.GetObject("ExamNo1");
    }
}
