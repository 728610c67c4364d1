/*
 * Provides a column whose cells are DataGridViewPagesCell and which is visible only when there is
 * more than one page. SetPageInfo stores the page counts and Clone carries them to copies. The
 * CellTemplate setter accepts only null or a DataGridViewPagesCell.
 */
using System.Windows.Forms;
namespace MarkFormsControl.Grid
{
    public class CustomPagesColumn : DataGridViewTextBoxColumn
    {
        internal int PageCount;
        internal int PagePerCount;

        public CustomPagesColumn()
        {
            base.CellTemplate = new DataGridViewPagesCell();
        }

        public void SetPageInfo(int pageCount, int pagePerCount)
        {
            this.PageCount = pageCount;
            this.PagePerCount = pagePerCount;
            this.Visible = this.PageCount > 1;
        }

        public override object Clone()
        {
            CustomPagesColumn col = base.Clone() as CustomPagesColumn;
            col.PageCount = this.PageCount;
            col.PagePerCount = PagePerCount;
            return col;
        }
        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            set
            {
                DataGridViewPagesCell cell = value as DataGridViewPagesCell;
                // Other cell types are ignored, while null is passed on to the base.
                if (value != null && cell == null) return;
                base.CellTemplate = value;
            }
        }
    }
}
