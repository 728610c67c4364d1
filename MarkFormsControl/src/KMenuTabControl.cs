/*
 * A TabControl that paints its own tab headers as a row of gradient, arrow-shaped bands with
 * centred titles. The constructor switches to owner-drawn fixed-size tabs and hooks DrawItem. The
 * first DrawItem turns on user painting, after which OnPaint draws the whole control: the
 * background, then each tab's band, notch, point and title. TitleFontColor sets the text colour of
 * unselected tabs, TabControlBackColor sets the background, and TabControlItemSize sets the tab
 * size that OnPaint enforces.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MarkFormsControl
{
    public class KMenuTabControl : TabControl
    {
        [Browsable(true)]
        [Description("选项卡标题字体颜色")]
        [Category("TitleColor")]
        [DefaultValue(typeof(Color), "White")]
        public Color TitleFontColor
        {
            get { return FontColor; }
            set { FontColor = value; }
        }
        [Browsable(true)]
        [Description("选项卡标题字体选中颜色")]
        [Category("TitleColor")]
        [DefaultValue(typeof(Color), "LightSkyBlue")]
        public Color TitleSelectedColor
        {
            get { return SelectedColor; }
            set { SelectedColor = value; }
        }
        [Browsable(true)]
        [Description("选项卡标题字体悬浮颜色")]
        [Category("TitleColor")]
        [DefaultValue(typeof(Color), "LightSeaGreen")]
        public Color TitleMoveColor
        {
            get { return MoveColor; }
            set { MoveColor = value; }
        }

        /// <summary>
        /// Backing values of the Title* properties. They match the DefaultValue attributes, so the
        /// designer serializes only changed values.
        /// </summary>
        Color SelectedColor = Color.LightSkyBlue;
        Color MoveColor = Color.LightSeaGreen;
        Color FontColor = Color.White;
        [Browsable(true)]
        [Description("整个控件的背景色")]
        [Category("外观")]
        public Color TabControlBackColor { get; set; }

        [Browsable(true)]
        [Description("TabControl ItemSize")]
        [Category("外观")]
        public Size TabControlItemSize { get; set; }
        public KMenuTabControl()
        {
            this.SuspendLayout();
            // Owner drawing raises DrawItem, whose handler switches the control over to OnPaint.
            this.DrawMode = TabDrawMode.OwnerDrawFixed;
            this.ResumeLayout(false);
            this.SizeMode = TabSizeMode.FillToRight;
            this.Multiline = true;
            TabControlBackColor = Color.White;
            // OnPaint copies this value into ItemSize, so this property, not ItemSize, decides the
            // tab size.
            TabControlItemSize = new Size(130, 55);
            this.DrawItem += new DrawItemEventHandler(this.KMenuTabControl_DrawItem);
            this.MouseMove += KMenuTabControl_MouseMove;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle r = base.ClientRectangle;
            using (SolidBrush back = new SolidBrush(TabControlBackColor))
            {
                e.Graphics.FillRectangle(back, r);
            }
            // Only a differing value is assigned, so ItemSize is not reset on every paint.
            if (this.ItemSize != TabControlItemSize)
            {
                this.ItemSize = TabControlItemSize;
            }
            using StringFormat format = new StringFormat();
            format.LineAlignment = StringAlignment.Center;
            format.Alignment = StringAlignment.Near;
            for (int i = 0; i < this.TabCount; i++)
            {
                Graphics g = e.Graphics;
                Rectangle tabRect = this.GetTabRect(i);

                // The band is 1 px narrower than the tab and 8 px shorter at both top and bottom,
                // so a 55 px tall tab rectangle gives a 39 px band.
                tabRect.Width = tabRect.Width - 1;
                tabRect.Inflate(0, -8);

                Brush brush = null;
                Color textColor;

                // The selected tab uses one fixed gradient with black text; the others use a
                // second fixed gradient with TitleFontColor.
                if (this.SelectedIndex == i)
                {
                    textColor = Color.Black;
                    brush = new LinearGradientBrush(tabRect.Location,
                    new Point(tabRect.X, tabRect.Y + tabRect.Height),
                    Color.FromArgb(255, 238, 142),
                        Color.FromArgb(255, 233, 106));

                    g.FillRectangle(brush, tabRect);
                }
                else
                {
                    textColor = this.FontColor;

                    brush = new LinearGradientBrush(tabRect.Location,
                new Point(tabRect.X, tabRect.Y + tabRect.Height),
                Color.FromArgb(41, 182, 173),
                    Color.FromArgb(41, 158, 148));
                    g.FillRectangle(brush, tabRect);
                }
                // Every tab except the first gets a white triangle cut into its left edge, 7 px
                // deep at mid-height.
                if (i > 0)
                {
                    Point p1 = new Point(tabRect.X, tabRect.Y);
                    Point p2 = new Point(tabRect.X + 7, tabRect.Y + tabRect.Height / 2);
                    Point p3 = new Point(tabRect.X, tabRect.Height + tabRect.Y);
                    Point[] pts = { p1, p2, p3 };
                    g.FillPolygon(Brushes.White, pts, FillMode.Winding);
                }
                // Every tab except the last gets a 7 px triangle past its right edge, filled with
                // its own gradient, forming the arrow point.
                if (i < this.TabCount - 1)
                {
                    Point p1 = new Point(tabRect.X + tabRect.Width, tabRect.Y);
                    Point p2 = new Point(tabRect.X + tabRect.Width + 7, tabRect.Y + tabRect.Height / 2);
                    Point p3 = new Point(tabRect.X + tabRect.Width, tabRect.Height + tabRect.Y);
                    Point[] pts = { p1, p2, p3 };
                    g.FillPolygon(brush, pts, FillMode.Winding);
                }

                // The fill brush is disposed and the variable reused for the text brush, which is
                // disposed after drawing.
                brush.Dispose();
                brush = new SolidBrush(textColor);

                SizeF textSize = g.MeasureString(this.Controls[i].Text, this.Font);
                // Text is centred horizontally. For example, a 129px width and 60px text move X by
                // 34. Y becomes the tab's own top plus (height − text height)/2 + 2, so a 39px band
                // and 21px text give 11 below it.
                tabRect.X += (int)((tabRect.Width - textSize.Width) / 2);
                tabRect.Y = this.GetTabRect(i).Y + (int)((tabRect.Height - textSize.Height) / 2) + 2;

                g.DrawString(this.TabPages[i].Text, this.Font, brush, tabRect, format);
                brush.Dispose();
            }
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                Rectangle r = base.DisplayRectangle;
                // Grows the page area by 3 px on every side. For example, a base of (4, 59, 200,
                // 100) becomes (1, 56, 206, 106).
                return new Rectangle(r.Left - 3, r.Top - 3, r.Width + 6, r.Height + 6);
            }
        }

        private void KMenuTabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            // UserPaint makes Windows Forms call OnPaint instead of drawing the tabs natively.
            // UpdateStyles applies the new styles to the control.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
        }

        private void KMenuTabControl_MouseMove(object sender, MouseEventArgs e)
        {
        }
    }
}
