/*
 * Shows an image that can be zoomed and scrolled, and lets the user pan it, drag a selection or
 * line over it, or resize and move a selected area. The two docked scroll bars hold the view
 * offset in image pixels. OnPaint scales the Graphics by _zoomScale after translating by minus
 * that offset, so an image point p appears at (p − scroll) × zoom. PointNoScale and PointToScale
 * convert between the two spaces. The cursor that OnMouseMove picks while hovering decides what
 * the next OnMouseDown does, and OnMouseUp clears the pressed button that later moves depend on.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using MarkBase;
using MarkEntity.Question;
using Emgu.CV;
using MarkBase.Entity;

namespace MarkFormsControl
{
    /// <summary>
    /// currentRect, the current selection, is kept in image coordinates so it stays over the same
    /// pixels when the zoom or scroll changes. CurrentArea lives in a space shifted from image
    /// coordinates by Offset.
    /// </summary>
    public class MarkPictureBox : PictureBox
    {
        /// <summary>
        /// Raised from OnMouseMove while the left button is held and the pointer has left the press
        /// point, after currentRect has been recomputed.
        /// </summary>
        public event EventHandler OnAreaChange;
        /// <summary>
        /// Raised at the end of SetZoomScale, only when the scale actually changed and the scroll
        /// bars were updated.
        /// </summary>
        public event EventHandler OnScaleChange;

        /// <summary>
        /// The scroll bars must exist before SetScrollBarVisibilityAndMaxMin touches them, so
        /// InitializeComponent runs first. With no image yet, that call just hides both bars.
        /// </summary>
        public MarkPictureBox()
        {
            InitializeComponent();
            _zoomScale = 1.0;
            SetScrollBarVisibilityAndMaxMin();
            // OnResize decides for itself when to repaint, and only does so when there is an image
            // and a non-empty view.
            ResizeRedraw = false;
            // The backing field starts false, so this assignment passes the change check in the
            // setter and attaches the mouse and resize handlers exactly once.
            PanableAndZoomable = true;
        }

        private void InitializeComponent()
        {
            horizontalScrollBar = new HScrollBar();
            verticalScrollBar = new VScrollBar();
            ((ISupportInitialize)this).BeginInit();
            SuspendLayout();
            // 
            // horizontalScrollBar
            // 
            horizontalScrollBar.Dock = DockStyle.Bottom;
            horizontalScrollBar.Location = new Point(0, 0);
            horizontalScrollBar.Name = "horizontalScrollBar";
            horizontalScrollBar.Size = new Size(80, 17);
            horizontalScrollBar.TabIndex = 2;
            horizontalScrollBar.Scroll += OnScroll;
            Controls.Add(horizontalScrollBar);
            // 
            // verticalScrollBar
            // 
            verticalScrollBar.Dock = DockStyle.Right;
            verticalScrollBar.Location = new Point(0, 0);
            verticalScrollBar.Name = "verticalScrollBar";
            verticalScrollBar.Size = new Size(17, 80);
            verticalScrollBar.TabIndex = 1;
            verticalScrollBar.Scroll += OnScroll;
            Controls.Add(verticalScrollBar);
            ((ISupportInitialize)this).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// 如果没有拖动的时候，单击时是否绘制选中区域
        /// </summary>
        bool _clickToNotDraw;
        /// <summary>
        /// When true, each right click toggles NotDraw and repaints (see OnMouseClick).
        /// </summary>
        public bool ClickToNotDraw
        {
            get { return _clickToNotDraw; }
            set { _clickToNotDraw = value; }
        }

        /// <summary>
        /// 是否允许框选
        /// </summary>
        bool _notDraw;
        /// <summary>
        /// Only toggled by OnMouseClick in this class; nothing here reads it while painting or
        /// dragging.
        /// </summary>
        public bool NotDraw
        {
            get { return _notDraw; }
            set { _notDraw = value; }
        }

        /// <summary>
        /// 图片的最大缩放比例
        /// </summary>
        double _maxScale = 4.0;
        /// <summary>
        /// Upper bound applied first in SetZoomScale; ChangeScale can only reach it through that
        /// clamp.
        /// </summary>
        public double MaxScale
        {
            get { return _maxScale; }
            set { _maxScale = value; }
        }


        /// <summary>
        /// 若图片本身太小，图片显示窗口允许统一放大的最小尺寸
        /// </summary>
        Size _minSize = Size.Empty;
        /// <summary>
        /// Treated as a lower bound on the image size when SetZoomScale works out the minimum zoom
        /// and the fix-point clamp. It does not change the drawn image.
        /// </summary>
        public Size MinSize
        {
            get { return _minSize; }
            set { _minSize = value; }
        }


        /// <summary>
        /// Also a lower bound on the image size in SetZoomScale, applied before MinSize.
        /// </summary>
        internal Size modelSize = Size.Empty;

        /// <summary>
        /// Added to an image point to get CurrentArea's coordinates and subtracted to go back. For
        /// example, with Offset (10,0), image point (120,60) is area point (130,60).
        /// </summary>
        public Point Offset = Point.Empty;

        /// <summary>
        /// Anchor set at press. It is the press point in control pixels, the area's top-left in
        /// control pixels when resizing, or the grab offset inside the area in area pixels when
        /// moving.
        /// </summary>
        Point _mouseDownPosition;
        Point _mouseDownLocation;
        /// <summary>
        /// Stays set until OnMouseUp resets it to None. OnMouseMove uses it to keep panning while
        /// the middle or right button is held.
        /// </summary>
        MouseButtons _mouseDownButton;

        bool _panableAndZoomable;
        bool _minScaleAdjust = true;

        /// <summary>
        /// 是否允许图片缩小之后，图片显示窗口统一放大
        /// </summary>
        public bool MinScaleAdjust
        {
            get { return _minScaleAdjust; }
            set { _minScaleAdjust = value; }
        }

        /// <summary>
        /// 当前选中的区域
        /// </summary>
        AreaBase _currentArea;
        public AreaBase CurrentArea
        {
            get { return _currentArea; }
            set
            {
                _currentArea = value;
            }
        }

        /// <summary>
        /// 当前窗口的坐标，不考虑缩放
        /// </summary>
        public Point MousePositionNoScale
        {
            // Converts the press anchor as if it were a control point. After a plain press this
            // gives the press point in image pixels.
            get
            {
                return this.PointNoScale(_mouseDownPosition);
            }
        }

        /// <summary>
        /// 当前窗口的坐标，不考虑缩放
        /// </summary>
        public Point MouseLocationNoScale
        {
            get
            {
                return this.PointNoScale(_mouseDownLocation);
            }

        }

        /// <summary>
        /// 当前选中的矩形，不考虑缩放
        /// </summary>
        public Rectangle CurrentRectangleNoScale
        {
            // currentRect is already in image pixels; this only truncates its fields to integers.
            get
            {
                return new Rectangle((int)currentRect.X, (int)currentRect.Y, (int)currentRect.Width, (int)currentRect.Height);
            }
        }

        public Point MouseDownLocation
        {
            get { return _mouseDownLocation; }
        }


        /// <summary>
        /// Action set from outside through CurrentAction. OnPaint treats values above zero as
        /// drawing modes.
        /// </summary>
        protected int currentAction = 0;
        /// <summary>
        /// When not PictureAction.None, this overrides currentAction in the getter; the public
        /// setter never writes it.
        /// </summary>
        protected int currentActionPrivate = 0;

        /// <summary>
        /// 当前状态，0为默认状态
        /// </summary>
        public virtual int CurrentAction
        {
            get
            {
                if (currentActionPrivate != PictureAction.None)
                {
                    return currentActionPrivate;
                }
                return currentAction;
            }
            set
            {
                currentAction = value;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            Focus();
            base.OnClick(e);
        }
        /// <summary>
        /// The setter only acts on a real change, so handlers are never attached twice or removed
        /// when they were never added.
        /// </summary>
        protected bool PanableAndZoomable
        {
            get { return _panableAndZoomable; }
            set
            {
                // If the value changed....
                if (_panableAndZoomable != value)
                {
                    // Save the new value
                    _panableAndZoomable = value;

                    if (_panableAndZoomable)
                    {
                        // Add event handlers
                        MouseEnter += OnMouseEnter;
                        MouseWheel += OnMouseWheel;
                        MouseMove += OnMouseMove;
                        Resize += OnResize;
                        MouseDown += OnMouseDown;
                        MouseUp += OnMouseUp;
                        MouseClick += OnMouseClick;
                        MouseDoubleClick += OnMouseDblClick;
                    }
                    else
                    {
                        // Remove event handlers
                        MouseEnter -= OnMouseEnter;
                        MouseWheel -= OnMouseWheel;
                        MouseMove -= OnMouseMove;
                        Resize -= OnResize;
                        MouseDown -= OnMouseDown;
                        MouseUp -= OnMouseUp;
                        MouseClick -= OnMouseClick;
                        MouseDoubleClick -= OnMouseDblClick;
                    }
                }
            }
        }
        bool _enterActive = false;
        public bool EnterActive
        {
            get { return _enterActive; }
            set { _enterActive = value; }
        }
        private void OnMouseEnter(object sender, EventArgs e)
        {
            if (!_enterActive)
            {
                return;
            }

            // 当鼠标进入到本控件时，将焦点切换到本控件
            if (TopLevelControl is Form form)
            {
                // Makes the control active as soon as the pointer enters, without waiting for the
                // click that OnClick handles.
                form.ActiveControl = this;
            }
        }
        /// <summary>
        /// Visibility and ranges depend on ClientSize, so they are recomputed before repainting.
        /// This is skipped while minimized or imageless.
        /// </summary>
        private void OnResize(object sender, EventArgs e)
        {
            // 当窗口大小发生变更时，主动触发图像的重绘
            Size viewSize = GetViewSize();
            if (Image != null && viewSize.Width > 0 && viewSize.Height > 0)
            {
                SetScrollBarVisibilityAndMaxMin();
                Invalidate();
            }
        }

        /// <summary>
        /// 处理鼠标滚轮事件
        /// 未按修饰键时竖直滚动图像
        /// 按住Ctrl时缩放图像
        /// </summary>
        protected void OnMouseWheel(object sender, MouseEventArgs e)
        {
            // Only a bare wheel scrolls and only a bare Ctrl zooms; any other modifier combination
            // does nothing.
            if (ModifierKeys == Keys.None)
            {
                int delta = 0;
                if (e.Delta > 0)
                {
                    delta = -verticalScrollBar.SmallChange;
                }
                else if (e.Delta < 0)
                {
                    delta = verticalScrollBar.SmallChange;
                }
                else
                {
                    return;
                }
                // Each notch moves one SmallChange, clamped to 0..Maximum. Nothing is repainted if
                // the clamp leaves the value unchanged.
                delta = verticalScrollBar.Value + delta;
                if (delta < 0)
                {
                    delta = 0;
                }
                if (delta > verticalScrollBar.Maximum)
                {
                    delta = verticalScrollBar.Maximum;
                }
                if (delta != verticalScrollBar.Value)
                {
                    verticalScrollBar.Value = delta;
                    Invalidate();
                }
            }
            else if (ModifierKeys == Keys.Control)
            {
                // The pointer position is passed so SetZoomScale keeps the image point under the
                // cursor fixed.
                ChangeScale(e.Delta, e.Location);
            }
        }


        /// <summary>
        /// 当滚动条发生变化时，重新绘制图像
        /// </summary>
        private void OnScroll(object sender, ScrollEventArgs e)
        {
            Invalidate();
        }

        InterpolationMode _interpolationMode = InterpolationMode.NearestNeighbor;

        /// <summary>
        /// 指定缩放比例过大时，模糊显示图片的算法
        /// </summary>
        [Bindable(false), Category("Design"), DefaultValue(InterpolationMode.NearestNeighbor)]
        public InterpolationMode InterpolationMode
        {
            get { return _interpolationMode; }
            set { _interpolationMode = value; }
        }


        /// <summary>
        /// 所有绘图工作
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // Paint can still arrive while the control is being torn down, after the images are
            // disposed.
            if (IsDisposed)
            {
                return;
            }
            int action = CurrentAction;

            // The transformed path is used only when the zoom is not 1 or a visible scroll bar is
            // off zero. Otherwise the image is drawn untransformed at the origin.
            if ((Image != null) && ((_zoomScale != 1.0) || (((horizontalScrollBar.Visible) &&
                (horizontalScrollBar.Value != 0)) || ((verticalScrollBar.Visible) &&
                (verticalScrollBar.Value != 0)))))
            {
                if (pe.Graphics.InterpolationMode != _interpolationMode)
                {
                    pe.Graphics.InterpolationMode = _interpolationMode;
                }
                // The existing transform is extended, so any transform already on the Graphics is
                // kept.
                using (Matrix graphicsTransform = pe.Graphics.Transform)
                {
                    if (_zoomScale != 1.0)
                    {
                        // Appended scale plus a translate prepended by default means image points
                        // are shifted by minus the scroll first, then scaled. This matches
                        // PointToScale.
                        graphicsTransform.Scale((float)_zoomScale, (float)_zoomScale, MatrixOrder.Append);
                    }

                    // A hidden bar contributes no offset even if its Value is not zero.
                    int x = horizontalScrollBar.Visible ? -horizontalScrollBar.Value : 0;
                    int y = verticalScrollBar.Visible ? -verticalScrollBar.Value : 0;
                    if (x != 0 || y != 0)
                    {
                        graphicsTransform.Translate(x, y);
                    }
                    pe.Graphics.Transform = graphicsTransform;

                    base.OnPaint(pe);
                }
            }
            else
            {
                // With no image, a red placeholder message is drawn at (100,100) before the base
                // paint.
                if (Image == null)
                {
                    using (Font font = new Font("宋体", 24))
                    {
                        pe.Graphics.DrawString("未加载到图片", font, Brushes.Red, new PointF(100, 100));
                    }
                }
                // Only this untransformed path catches and logs exceptions from the base paint.
                try
                {
                    base.OnPaint(pe);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError("绘图出错", ex);
                }

            }
            // The selection overlay is hidden while panning (Hand), moving (SizeAll) or resizing
            // (SizeNWSE).
            if (Cursor != Cursors.Hand && Cursor != Cursors.SizeAll && Cursor != Cursors.SizeNWSE)
            {
                // currentRect is in image pixels and is drawn with the Graphics transform set
                // above, so on the zoomed path it lines up with the image.
                if (action > 0 || _mouseDownButton == MouseButtons.Right)
                {
                    using (Pen p = new Pen(Color.Blue, 1))
                    {

                        switch (action)
                        {
                            // Line modes store a signed width and height from the press point (see
                            // GetRectangle), so the diagonal runs from the press point to the
                            // pointer in any direction.
                            case (int)DrawType.LineType:
                            case (int)DrawType.CorrectedImage:
                                {
                                    pe.Graphics.DrawLine(p, currentRect.X, currentRect.Y, currentRect.X + currentRect.Width,
                                        currentRect.Y + currentRect.Height);
                                }
                                break;
                            // Eraser mode draws no overlay; derived classes handle erasing through
                            // EraserMovement.
                            case (int)DrawType.Eraser:
                                break;
                            default:
                                {
                                    pe.Graphics.DrawRectangle(p, (int)currentRect.X, (int)currentRect.Y,
                                        (int)currentRect.Width, (int)currentRect.Height);
                                }
                                break;
                        }

                    }


                }
            }
        }


        #region Scroll Bar

        /// <summary>
        /// 重新调整布局，后显示水平或竖直滚动条
        /// </summary>
        private void SetScrollBarVisibilityAndMaxMin()
        {
            // Both bars start hidden, so an imageless control shows none.
            horizontalScrollBar.Visible = false;
            verticalScrollBar.Visible = false;
            if (null == Image)
            {
                return;
            }
            // 如果图像宽度大于可视区，显示水平滚动条 
            horizontalScrollBar.Visible = (int)(Image.Size.Width * _zoomScale) > ClientSize.Width;
            // 如果图像高度大于可视区，显示竖直滚动条
            verticalScrollBar.Visible = (int)(Image.Size.Height * _zoomScale) > ClientSize.Height;

            verticalScrollBar.Cursor = horizontalScrollBar.Cursor = Cursors.Default;

            // 设置滚动条属性
            if (horizontalScrollBar.Visible)
            {
                // Maximum is first set to the image pixels that don't fit the view at this zoom.
                // For example, a 2000-wide image, 817 client width, a 17-wide vertical bar and
                // zoom 2 gives 2000 − 800/2 = 1600.
                horizontalScrollBar.Maximum = Image.Size.Width - (int)(Math.Max(0,
                    ClientSize.Width - (verticalScrollBar.Visible ? verticalScrollBar.Width : 0)) / _zoomScale);
            }
            else
            {
                horizontalScrollBar.Maximum = 0;
            }
            // Page and arrow steps are a tenth and a twentieth of the scrollable range, never
            // below 1; for 1600 that is 160 and 80.
            horizontalScrollBar.LargeChange = Math.Max(horizontalScrollBar.Maximum / 10, 1);
            horizontalScrollBar.SmallChange = Math.Max(horizontalScrollBar.Maximum / 20, 1);
            // A WinForms scroll bar only lets the user reach Maximum − LargeChange + 1, so adding
            // LargeChange makes the whole overflow reachable.
            horizontalScrollBar.Maximum += horizontalScrollBar.LargeChange;

            if (verticalScrollBar.Visible)
            {
                verticalScrollBar.Maximum = Image.Size.Height - (int)(Math.Max(0,
                    ClientSize.Height - (horizontalScrollBar.Visible ? horizontalScrollBar.Height : 0)) / _zoomScale);
            }
            else
            {
                verticalScrollBar.Maximum = 0;
            }
            // Same sizing as the horizontal bar, using the client height minus the horizontal
            // bar's height.
            verticalScrollBar.LargeChange = Math.Max(verticalScrollBar.Maximum / 10, 1);
            verticalScrollBar.SmallChange = Math.Max(verticalScrollBar.Maximum / 20, 1);
            verticalScrollBar.Maximum += verticalScrollBar.LargeChange;
        }

        /// <summary>
        /// Created in InitializeComponent and docked inside this control. Their Value is the
        /// image-pixel offset of the view's top-left corner.
        /// </summary>
        HScrollBar horizontalScrollBar;
        VScrollBar verticalScrollBar;
        [Browsable(false)]
        public HScrollBar HorizontalScrollBar { get { return horizontalScrollBar; } }
        [Browsable(false)]
        public VScrollBar VerticalScrollBar { get { return verticalScrollBar; } }

        #endregion

        /// <summary>
        /// Current selection in image pixels, written by GetRectanglePreserveAspect and emptied by
        /// ClearRectangle.
        /// </summary>
        RectangleF currentRect = Rectangle.Empty;

        /// <summary>
        /// 鼠标事件
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            int action = CurrentAction;
            // A middle or right drag always pans. A left drag pans only with no action and the
            // default cursor, meaning the press did not start on the area.
            if (_mouseDownButton == MouseButtons.Middle || _mouseDownButton == MouseButtons.Right
                || (action == PictureAction.None && Cursor == Cursors.Default && _mouseDownButton == MouseButtons.Left))
            {
                // With no visible bar there is nothing to pan, so control falls through to the
                // selection logic below.
                if (horizontalScrollBar.Visible || verticalScrollBar.Visible)
                {
                    // Screen movement is converted to image pixels and truncated toward zero. At
                    // zoom 4, a 3-pixel move gives 0.
                    int x = (int)((e.X - _mouseDownPosition.X) / _zoomScale);
                    int y = (int)((e.Y - _mouseDownPosition.Y) / _zoomScale);
                    // The anchor is not updated on a zero step, so small moves add up until they
                    // reach a whole image pixel.
                    if (x == 0 && y == 0)
                    {
                        return;
                    }
                    // Scroll moves opposite to the drag so the image follows the pointer, clamped
                    // to the bar's range.
                    horizontalScrollBar.Value = Math.Max(Math.Min(horizontalScrollBar.Value - x, horizontalScrollBar.Maximum), horizontalScrollBar.Minimum);
                    verticalScrollBar.Value = Math.Max(Math.Min(verticalScrollBar.Value - y, verticalScrollBar.Maximum), verticalScrollBar.Minimum);
                    // Each axis re-anchors only if it moved, keeping the leftover fraction on the
                    // other axis.
                    if (x != 0)
                    {
                        _mouseDownPosition.X = e.Location.X;
                    }
                    if (y != 0)
                    {
                        _mouseDownPosition.Y = e.Location.Y;
                    }
                    Invalidate();
                    return;
                }
            }

            // Reads the live button state rather than e.Button, so any move with the left button
            // down counts.
            if (Control.MouseButtons == MouseButtons.Left)
            {
                //只有在左键按下时才触发
                if (action == (int)DrawType.Eraser)
                {
                    EraserMovement(e.Location);
                    return;
                }

                // Recomputes currentRect and, depending on the cursor chosen at press, resizes or
                // moves CurrentArea.
                GetRectanglePreserveAspect(e.Location, _mouseDownPosition, e.Button);

                Invalidate();
                // Set here and cleared at each press; not read elsewhere in this class.
                _bufferPoint = e.Location;
                if (OnAreaChange != null && e.Location != _mouseDownLocation)
                {
                    OnAreaChange(this, new EventArgs());
                    return;
                }
            }
            else
            {
                // Hover path: the pointer is mapped to area coordinates so it can be tested
                // against CurrentArea.
                Point p = PointNoScale(e.Location);

                p.Offset(Offset);
                if (_currentArea != null)
                {
                    // The resize handle is checked before the body, so it wins where the two
                    // overlap.
                    if (_currentArea.ResizeRegion.Contains(p))
                    {
                        Cursor = Cursors.SizeNWSE;
                        return;

                    }

                }

                if (_currentArea != null)
                {
                    // Moving is offered only when no action is active; the cursor chosen here
                    // controls the next OnMouseDown.
                    if (action == PictureAction.None && _currentArea.IsVisible(p))
                    {
                        Cursor = Cursors.SizeAll;
                        return;
                    }
                }
                // This also restores the cursor after a pan, because OnMouseUp leaves Hand in
                // place until the next hover move.
                if(action>0)
                {
                    Cursor = GetCursor();
                }
                else
                {
                    Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Hook for eraser mode, called while dragging and on a click that did not move; it does
        /// nothing here.
        /// </summary>
        protected virtual void EraserMovement(Point point)
        {

        }

        /// <summary>
        /// Cursor shown over the image while an action is active; derived classes may override it.
        /// </summary>
        protected virtual Cursor GetCursor()
        {
            return Cursors.Cross;
        }

        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            if (_clickToNotDraw)
            {
                if (e.Button == MouseButtons.Right)
                {
                    // Toggled only when ClickToNotDraw is set, and only by the right button.
                    _notDraw = !_notDraw;
                    this.Invalidate();
                }
            }
        }

        private void OnMouseDblClick(object sender, MouseEventArgs e)
        {
            // Flags that the next OnMouseUp should be skipped, so a double-click's release does
            // not finish a selection.
            afterDoubleClick = true;

        }
        bool afterDoubleClick = false;
        Point _bufferPoint = Point.Empty;
        /// <summary>
        /// 按下鼠标
        /// </summary>
        public void OnMouseDown(object sender, MouseEventArgs e)
        {
            // In this class, SizeNWSE and SizeAll are only set while _currentArea is non-null, so
            // it is dereferenced here without a check.
            if (Cursor == Cursors.SizeNWSE && e.Button != MouseButtons.Middle && e.Button != MouseButtons.Right)
            {
                // For a resize the anchor becomes the area's top-left corner in control pixels:
                // area point to image point by subtracting Offset, then PointToScale.
                Point p = new Point(_currentArea.Rect.X, _currentArea.Rect.Y);
                p.Offset(-Offset.X, -Offset.Y);
                this._mouseDownPosition = PointToScale(p);
            }
            else if (Cursor == Cursors.SizeAll && e.Button != MouseButtons.Middle && e.Button != MouseButtons.Right)
            {
                // For a move the anchor is the grab offset inside the area. Pointer at image
                // (120,60), Offset (10,0) and area at (100,50) give (30,10).
                this._mouseDownPosition = PointNoScale(e.Location);
                this._mouseDownPosition.Offset(-_currentArea.Rect.X, -_currentArea.Rect.Y);
                this._mouseDownPosition.Offset(Offset.X, Offset.Y);
            }
            else
            {
                // For panning and new selections, the anchor is the raw press point in control
                // pixels.
                this._mouseDownPosition = e.Location;
            }
            this._mouseDownLocation = e.Location;
            this._mouseDownButton = e.Button;
            _bufferPoint = Point.Empty;
            // Hand marks the pan; it also suppresses the overlay in OnPaint and the selection
            // branch in GetRectanglePreserveAspect.
            if (e.Button == MouseButtons.Middle || e.Button == MouseButtons.Right)
            {
                Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Starts a move from outside the mouse handlers using the same grab-offset anchor as
        /// OnMouseDown. _currentArea must be non-null.
        /// </summary>
        public void MoveStart(MouseEventArgs e)
        {
            _mouseDownPosition = PointNoScale(e.Location);
            _mouseDownPosition.Offset(-_currentArea.Rect.X, -_currentArea.Rect.Y);
            _mouseDownPosition.Offset(Offset.X, Offset.Y);
        }

        /// <summary>
        /// Centres the view on an image point. fixPoint.X 1000, Width 800 and zoom 2 give a scroll
        /// of 1000 − 200 = 800.
        /// </summary>
        public void SetPostion(PointF fixPoint)
        {
            int scrollX = (int)(fixPoint.X - Width / _zoomScale / 2F);
            int scrollY = (int)(fixPoint.Y - Height / _zoomScale / 2F);
            // Ranges are refreshed first so the clamp below uses bounds for the current zoom.
            SetScrollBarVisibilityAndMaxMin();
            horizontalScrollBar.Value = Math.Min(Math.Max(horizontalScrollBar.Minimum, scrollX), horizontalScrollBar.Maximum);
            verticalScrollBar.Value = Math.Min(Math.Max(verticalScrollBar.Minimum, scrollY), verticalScrollBar.Maximum);
            Invalidate();
        }

        /// <summary>
        /// Each notch zooms by ×1.25 in or ×0.75 out; a zero delta does nothing.
        /// </summary>
        public void ChangeScale(int delta, Point position)
        {
            double zoomFactor = 1;
            if (delta > 0)
            {
                zoomFactor = 1.25;
            }
            else if (delta < 0)
            {
                zoomFactor = 0.75;
            }
            else
            {
                return;
            }
            double zoom = ZoomScale * zoomFactor;
            // Crossing 1 in either direction snaps to exactly 1. For example, 1.25 × 0.75 = 0.9375
            // becomes 1, so the native size is always reachable.
            if (ZoomScale > 1 && zoom < 1)
            {
                zoom = 1;
            }
            if (ZoomScale < 1 && zoom > 1)
            {
                zoom = 1;
            }
            // SetZoomScale may still clamp the result or reject it.
            SetZoomScale(zoom, position);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            // This release follows a double-click, so the pressed button is cleared and the
            // selection is left as it is.
            if (afterDoubleClick)
            {
                this._mouseDownButton = MouseButtons.None;
                afterDoubleClick = false;
                return;
            }
            int action = CurrentAction;
            if (e.Button == MouseButtons.Left && _mouseDownButton == MouseButtons.Left)
            {
                // A release that moved updates the selection one last time; a release in place
                // counts as a click.
                if (_mouseDownPosition != e.Location)
                {
                    GetRectanglePreserveAspect(e.Location, _mouseDownPosition, e.Button);
                    // The eraser does not keep a selection after a drag.
                    if (action == (int)DrawType.Eraser)
                    {
                        ClearRectangle();
                    }
                }
                else
                {
                    if (action == (int)DrawType.Eraser)
                    {
                        EraserMovement(e.Location);
                    }
                }
            }
            // Clearing the button ends any pan, since OnMouseMove checks _mouseDownButton.
            this._mouseDownButton = MouseButtons.None;
        }

        /// <summary>
        /// 根据当前的平移和缩放比例，将图像上的点转换为控件上的位置
        /// </summary>
        public Point PointToScale(Point p)
        {
            // Inverse of PointNoScale: scale, then subtract the scroll offset in control pixels.
            // Image (125,0) at scroll 100 and zoom 2 gives (50,0).
            p.X = (int)(p.X * _zoomScale);
            p.Y = (int)(p.Y * _zoomScale);
            p.Offset(-(int)(horizontalScrollBar.Value * _zoomScale), -(int)(verticalScrollBar.Value * _zoomScale));
            return p;
        }

        /// <summary>
        /// 根据当前的平移和缩放比例，将鼠标的位置转换为图像上的点
        /// </summary>
        public Point PointNoScale(Point p)
        {
            // The scroll is converted to control pixels and truncated before the divide. Control
            // (50,0) at scroll 100 and zoom 2 gives (250/2, 0) = (125,0).
            p.Offset((int)(horizontalScrollBar.Value * _zoomScale), (int)(verticalScrollBar.Value * _zoomScale));
            p.X = (int)(p.X / _zoomScale);
            p.Y = (int)(p.Y / _zoomScale);
            return p;
        }


        /// <summary>
        /// Same mapping as PointNoScale for the location; the size is divided by the zoom only.
        /// </summary>
        public Rectangle RectNoScale(Rectangle rect)
        {
            rect.Offset((int)(horizontalScrollBar.Value * _zoomScale), (int)(verticalScrollBar.Value * _zoomScale));
            rect.X = (int)(rect.X / _zoomScale);
            rect.Y = (int)(rect.Y / _zoomScale);
            rect.Width = (int)(rect.Width / _zoomScale);
            rect.Height = (int)(rect.Height / _zoomScale);
            return rect;
        }

        /// <summary>
        /// 图片控件的可视区大小
        /// </summary>
        protected internal Size GetViewSize()
        {
            // Client area left over after subtracting whichever scroll bars are visible.
            return new Size(ClientSize.Width - (verticalScrollBar.Visible ? verticalScrollBar.Width : 0),
                ClientSize.Height - (horizontalScrollBar.Visible ? horizontalScrollBar.Height : 0));
        }

        /// <summary>
        /// 根据当前缩放比例，计算图像的尺寸
        /// </summary>
        protected internal Size GetImageSize()
        {
            // Returns an empty size with no image; otherwise the scaled size, rounded rather than
            // truncated.
            if (Image == null)
                return new Size();

            Size imageSize = Image.Size;
            return new Size((int)Math.Round(imageSize.Width * _zoomScale),
                (int)Math.Round(imageSize.Height * _zoomScale));
        }

        /// <summary>
        /// 返回两个size中，长宽较小的一个
        /// </summary>
        protected static Size Min(Size s1, Size s2)
        {
            // Compares each dimension separately, so the result can take its width from one size
            // and its height from the other.
            return new Size(s1.Width < s2.Width ? s1.Width : s2.Width, s1.Height < s2.Height ? s1.Height : s2.Height);
        }

        public void DrawReversibleRectangle(Rectangle rect)
        {

            // DrawReversibleFrame requires screen coordinates
            rect.Location = this.PointToScreen(rect.Location);
            // The frame is drawn reversibly on the screen, so drawing the same rectangle again
            // removes it.
            ControlPaint.DrawReversibleFrame(rect, Color.White, FrameStyle.Dashed);
        }

        /// <summary>
        /// 根据鼠标按下点和当前点，生成框选区域
        /// </summary>
        private RectangleF GetRectanglePreserveAspect(Point p1, Point p2, MouseButtons button)
        {
            // Built in control pixels from the pointer (p1) and the anchor (p2).
            RectangleF rect = GetRectangle(p1, p2);

            // A right-button drag keeps the view's aspect ratio, so the selection can be zoomed to
            // fill the view.
            if (button == _mouseDownButton && button == MouseButtons.Right)
            {


                // Pin down which rectangle to resize
                Size imageDrawSize = GetViewSize();
                // The side that is too long is shortened. View 800×600 (ratio 1.333) with a
                // 200×100 drag gives a width of 133.3.
                if ((double)rect.Width / rect.Height > ((double)imageDrawSize.Width) / imageDrawSize.Height)
                {
                    rect.Width = (float)((double)imageDrawSize.Width / imageDrawSize.Height * rect.Height);
                }
                else if ((double)rect.Width / rect.Height < ((double)imageDrawSize.Width) / imageDrawSize.Height)
                {
                    rect.Height = (float)((double)rect.Width / imageDrawSize.Width * imageDrawSize.Height);
                }

                // When the drag went up or left, the shortened side is re-pinned so the rectangle
                // still ends at the press point.
                if (rect.Y != p2.Y)
                {
                    rect.Y = p2.Y - rect.Height;
                }
                if (rect.X != p2.X)
                {
                    rect.X = p2.X - rect.Width;
                }
            }

            // Stored in image pixels: add the scroll in control pixels, then divide everything by
            // the zoom.
            currentRect = rect;
            currentRect.Offset((float)(horizontalScrollBar.Value * _zoomScale), (float)(verticalScrollBar.Value * _zoomScale));
            currentRect.X = (float)(currentRect.X / _zoomScale);
            currentRect.Y = (float)(currentRect.Y / _zoomScale);
            currentRect.Width = (float)(currentRect.Width / _zoomScale);
            currentRect.Height = (float)(currentRect.Height / _zoomScale);

            // The resize anchor is the area's top-left on screen, so dragging right and down from
            // it changes only the size.
            if (_currentArea != null && this.Cursor == Cursors.SizeNWSE)
            {
                // x在前 y在后 拖动式改变矩形大小
                if (p1.X > _mouseDownPosition.X && p1.Y > _mouseDownPosition.Y)
                {
                    // Keeps the area's location and takes the width and height from currentRect in
                    // image pixels.
                    Rectangle r = _currentArea.Rect;
                    r.Width = (int)currentRect.Width;
                    r.Height = (int)currentRect.Height;
                    _currentArea.Rect = r; 
                    _currentArea.DrawingFinish();
                }
                else
                {
                    // Dragging past the top-left corner uses the normalized rectangle, so the old
                    // corner becomes the opposite one. Offset maps it into area space.
                    Rectangle r = new Rectangle((int)currentRect.X, (int)currentRect.Y, (int)currentRect.Width, (int)currentRect.Height);
                    r.Offset(Offset);
                    _currentArea.Rect = r;
                    _currentArea.DrawingFinish();
                }
            }
            else if (this.Cursor == Cursors.SizeAll)
            {
                // New top-left equals the pointer in area space minus the grab offset. Image
                // (150,80), grab (30,10) and Offset (10,0) give (130,70).
                Point p = PointNoScale(p1);
                p.Offset(-_mouseDownPosition.X, -_mouseDownPosition.Y);
                p.Offset(Offset);
                if (this._currentArea != null)
                {
                    this._currentArea.ChangeRectPosition(p.X, p.Y);
                    _currentArea.DrawingFinish();
                }
                Invalidate();

            }



            // The returned rectangle is still in control pixels, before the conversion above.
            return rect;
        }



        /// <summary>
        /// Line modes keep direction: the rectangle starts at p2 with a signed size. Other modes
        /// normalize; p1 (10,40) and p2 (50,20) give (10,20,40,20).
        /// </summary>
        public RectangleF GetRectangle(Point p1, Point p2)
        {
            switch (CurrentAction)
            {
                case (int)DrawType.CorrectedImage:
                case (int)DrawType.LineType:
                    return new RectangleF(p2, new SizeF(p1.X - p2.X, p1.Y - p2.Y));
                default:
                    {
                        int miny = Math.Min(p1.Y, p2.Y);
                        int maxy = Math.Max(p1.Y, p2.Y);
                        int minx = Math.Min(p1.X, p2.X);
                        int maxx = Math.Max(p1.X, p2.X);
                        return new Rectangle(minx, miny, maxx - minx, maxy - miny);
                    }
            }
        }



        /// <summary>
        /// 当前的缩放比例
        /// </summary>
        protected double _zoomScale;
        /// <summary>
        /// Changed only through SetZoomScale; it starts at 1.
        /// </summary>
        [Browsable(false)]
        public double ZoomScale { get { return _zoomScale; } }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Mat DisplayedImage
        {
            // Frees the previous bitmap before replacing it. Image and _bitmap usually point to
            // the same object.
            set
            {
                if (Image != null)
                    Image.Dispose();
                if (_bitmap != null)
                {
                    _bitmap.Dispose();
                }
                if (value != null)
                {
                    // An empty Mat clears the display just like null.
                    if (value.IsEmpty)
                    {
                        _bitmap = null;
                        Image = null;
                    }
                    else
                    {
                        // The scroll ranges depend on the image size, so they are recomputed for
                        // the new bitmap. The zoom is kept.
                        Image = _bitmap = value.ToBitmap();
                        SetScrollBarVisibilityAndMaxMin();
                    }
                }
                else
                {
                    _bitmap = null;
                    Image = null;
                }
            }
        }
        public Bitmap Bitmap
        {
            get { return _bitmap; }
        }
        /// <summary>
        /// Bitmap made from the current Mat and shown as Image; this control disposes it.
        /// </summary>
        protected Bitmap _bitmap;
        /// <summary>
        /// Source Mat owned by this control and disposed when replaced or disposed.
        /// </summary>
        protected MatSelf _image;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual MatSelf ImageMat
        {
            get { return _image; }
            set
            {
                // Assigning the same object again does not dispose it.
                if (_image != null && _image != value)
                {
                    _image.Dispose();
                }

                _image = value;
                // A null value clears the Mat reference only; the bitmap already shown stays in
                // Image.
                if (value != null)
                {
                    DisplayedImage = value;
                }
            }
        }

        /// <summary>
        /// Disposes the Image, the Mat and the bitmap without clearing the fields; callers should
        /// assign new images before painting again.
        /// </summary>
        public void DisposeImage()
        {
            if (Image != null)
            {
                Image.Dispose();
            }
            if (_image != null)
            {
                _image.Dispose();
            }

            if (_bitmap != null)
            {
                _bitmap.Dispose();
            }
        }


        /// <summary>
        /// 设置指定的缩放比例
        /// 当前支持的缩放比例，范围为(原始尺寸像素/图像框像素, _maxScale) 
        /// </summary>
        public void SetZoomScale(double zoomScale, Point fixPoint)
        {
            // Without an image there is nothing to scale, and the scroll ranges could not be
            // computed.
            if (Image == null)
            {
                return;
            }
            // The requested scale is capped at MaxScale before any other adjustment.
            if (zoomScale > _maxScale)
            {
                zoomScale = _maxScale;
            }

            // A working copy; raising it to modelSize and MinSize only affects the calculations
            // below.
            Size imageSize = Image.Size;

            // The working size is never smaller than modelSize.
            if (imageSize.Width < modelSize.Width)
            {
                imageSize.Width = modelSize.Width;
            }
            if (imageSize.Height < modelSize.Height)
            {
                imageSize.Height = modelSize.Height;
            }

            //最小尺寸
            if (imageSize.Width < _minSize.Width)
            {
                imageSize.Width = _minSize.Width;
            }
            if (imageSize.Height < _minSize.Height)
            {
                imageSize.Height = _minSize.Height;
            }


            // 缩放比例小于最小比例时:
            if (zoomScale < 1 && _minScaleAdjust)
            {
                // 如果图像宽度无法放满控件：
                if (imageSize.Width * zoomScale < ClientSize.Width)
                {
                    // 如果图像高度也无法放满控件：
                    if (imageSize.Height * zoomScale < ClientSize.Height)
                    {
                        // When a zoom-out would leave the image smaller than the client in both
                        // directions, the scale is raised to 80% of the fit scale, never above 1.
                        // A 2000×2000 image in a 1000×800 client gives 0.32.
                        double xscale = (double)ClientSize.Width / imageSize.Width;
                        double yscale = (double)ClientSize.Height / imageSize.Height;
                        double scale = Math.Min(xscale, yscale) * 0.8;
                        if (zoomScale < scale)
                        {
                            zoomScale = Math.Min(1, scale); //将缩放比例改为最小比例
                        }
                    }
                }
            }

            // A scale that is unchanged after the adjustments is a no-op, and OnScaleChange is not
            // raised.
            if (_zoomScale == zoomScale)
            {
                return;
            }
            // Refuses to shrink the image below 2 pixels on either side.
            if (zoomScale < _zoomScale && (imageSize.Width * zoomScale < 2 || imageSize.Height * zoomScale < 2))
            {
                return;
            }
            if (zoomScale > _zoomScale && zoomScale > _maxScale)
            {
                return;
            }
            // The fixed point cannot lie beyond the scaled image's extent.
            fixPoint.X = Math.Min(fixPoint.X, (int)(imageSize.Width * _zoomScale));
            fixPoint.Y = Math.Min(fixPoint.Y, (int)(imageSize.Height * _zoomScale));

            // Scroll shift fix/old − fix/new keeps the image point under fixPoint still. With fix
            // 400, old 1 and new 1.25 the shift is 400 − 320 = 80.
            int deltaCX = (int)(fixPoint.X * (zoomScale - _zoomScale) / zoomScale / _zoomScale);
            int deltaCY = (int)(fixPoint.Y * (zoomScale - _zoomScale) / zoomScale / _zoomScale);

            // The new scale must be stored before the ranges are recomputed, because
            // SetScrollBarVisibilityAndMaxMin reads _zoomScale.
            _zoomScale = zoomScale;
            int newScrollPosX = horizontalScrollBar.Value + deltaCX;
            int newScrollPosY = verticalScrollBar.Value + deltaCY;
            // The shifted positions are clamped to the new ranges, which can cancel the
            // fixed-point shift near the edges.
            SetScrollBarVisibilityAndMaxMin();
            horizontalScrollBar.Value = Math.Min(Math.Max(horizontalScrollBar.Minimum, newScrollPosX), horizontalScrollBar.Maximum);
            verticalScrollBar.Value = Math.Min(Math.Max(verticalScrollBar.Minimum, newScrollPosY), verticalScrollBar.Maximum);
            Invalidate();
            if (OnScaleChange != null)
            {
                OnScaleChange(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Empties the overlay; the next paint shows nothing until a new drag.
        /// </summary>
        public void ClearRectangle()
        {
            currentRect = Rectangle.Empty;
        }



        /// <summary>
        /// Releases the Mat and bitmap this control owns; base.Dispose runs afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Null out image
            if (disposing)
            {
                // Skipped when called from a finalizer (disposing false).
                if (_image != null)
                {
                    _image.Dispose();
                }
                if (_bitmap != null)
                {
                    _bitmap.Dispose();
                }

            }
            base.Dispose(disposing);
        }

    }
}
