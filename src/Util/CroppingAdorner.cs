/*
 * Draws a cropping overlay on an Image. A PuncturedRect shades everything outside an interior
 * rectangle, and five CropThumb squares on a Canvas sit at its four corners and at its bottom
 * centre. Dragging the bottom thumb moves the rectangle without resizing it. Dragging a corner
 * thumb grows or shrinks it by a fixed step about its centre, keeping its aspect ratio. After each
 * drag the thumbs are repositioned and CropChanged is raised. The interior rectangle held by
 * _prCropMask is the one state every handler reads and writes, and BpsCrop and
 * GetCropImageFromRealSize turn it into a CroppedBitmap of either the displayed source or the
 * full-size bitmap given to the constructor.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace FenleBex.Util
{
    public class CroppingAdorner : Adorner
    {
        /// <summary>
        /// Returns the interior rectangle as is, in device-independent units measured from the
        /// adorned element's top-left, not in bitmap pixels.
        /// </summary>
        public Rect ClippingRectangle
        {
            get { return _prCropMask.RectInterior; }
        }

        // Routed event raised whenever the crop area changes
        public static readonly RoutedEvent CropChangedEvent;
        /// <summary>
        /// CLR wrapper over the bubbling routed event, so handlers can also be attached on elements
        /// above the adorner in the visual tree.
        /// </summary>
        public event RoutedEventHandler CropChanged
        {
            add { AddHandler(CropChangedEvent, value); }
            remove { RemoveHandler(CropChangedEvent, value); }
        }

        // A fill for the external area.
        public static DependencyProperty FillProperty;
        /// <summary>
        /// Shades the area outside the crop rectangle; the default set in the static constructor is
        /// a translucent red, and every change is copied to the mask by FillPropChanged.
        /// </summary>
        public Brush Fill
        {
            get {  return (Brush)GetValue (FillProperty); }
            set { SetValue(FillProperty, value); }
        }
        /// <summary>
        /// Change callback registered for this type only; it forwards the new brush to _prCropMask,
        /// because the mask draws with its own Fill value.
        /// </summary>
        private static void FillPropChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            CroppingAdorner ca = d as CroppingAdorner;
            if (ca != null)
                ca._prCropMask.Fill = (Brush)args.NewValue;
        }

        // to crop PuncturedRect object
        public PuncturedRect _prCropMask;
        /// <summary>
        /// Hosts the thumbs so SetThumbs can place them with Canvas.Left and Canvas.Top;
        /// ArrangeOverride lays it over the whole adorned area.
        /// </summary>
        Canvas _cnvThumbs;
        
        // Crop thumb class used.
        class CropThumb : Thumb
        {
            /// <summary>
            /// Side length of the square thumb in device-independent units, fixed at construction.
            /// </summary>
            int _cpx;
            internal CropThumb(int cpx) { _cpx = cpx; }

            // No children
            protected override Visual GetVisualChild(int index)
            {
                return null;
            }

            // Rendering Visual.
            protected override void OnRender(DrawingContext drawingContext)
            {
                // Draws a white square with a 1-unit black border from the thumb's own origin;
                // SetPos offsets that origin so the square's centre lands on the target point.
                drawingContext.DrawRoundedRectangle(
                                                    Brushes.White,       // Fill with White
                                                    new Pen(Brushes.Black, 1), // Stroke with Black
                                                    new Rect(new Size(_cpx, _cpx)), // Size of thumb.
                                                    1, 1); // Corner radi.
            }
            // Position
            internal void SetPos(double x, double y)
            {
                // Integer division: a 7-unit thumb is shifted by 3, so odd sizes sit half a unit
                // off centre.
                Canvas.SetTop(this, (y - _cpx / 2));
                Canvas.SetLeft(this, (x - _cpx / 2));
            }
        }
        /// <summary>
        /// The four corner thumbs resize the rectangle; _crtBottom sits at the bottom centre and
        /// moves it whole.
        /// </summary>
        CropThumb _crtTopLeft, _crtTopRight, _crtBottomLeft, _crtBottomRight, _crtBottom;

        // Thumbs visual collection.
        VisualCollection _vc;

        // To veryfy&modify POINT
        private static double s_dpiX, s_dpiY;

        /// <summary>
        /// adorner Constructor.
        /// </summary>
        /// <param name="ResizeImage">The adorned image</param>
        /// <param name="rcInit">initial Rect</param>
        /// <param name="RealBitmapSource">The full size bitmap</param>
        public CroppingAdorner(Image ResizeImage, Rect rcInit, BitmapSource RealBitmapSource)
            : base(ResizeImage)
        {
            // The order of _vc fixes drawing order: the mask is added first, so the thumbs canvas
            // is drawn on top of it.
            _vc = new VisualCollection(this);
            _prCropMask = new PuncturedRect();
            // The mask takes no mouse input, so only the thumbs react to drags.
            _prCropMask.IsHitTestVisible = false;
            _prCropMask.RectInterior = rcInit;
            // Copies the current, default Fill into the mask, because FillPropChanged runs only
            // when the value changes and would never deliver the default.
            _prCropMask.Fill = Fill;
            _vc.Add(_prCropMask);

            // The canvas must exist before BuildCorner runs, since each thumb is added to its
            // children.
            _cnvThumbs = new Canvas();
            _cnvThumbs.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            _cnvThumbs.VerticalAlignment = VerticalAlignment.Stretch;
            _vc.Add(_cnvThumbs);

            // Thumbs
            BuildCorner(ref _crtBottom, Cursors.SizeAll, CORNER_TYPE.MOVE);
            BuildCorner(ref _crtTopLeft, Cursors.SizeNWSE, CORNER_TYPE.RESIZE);
            BuildCorner(ref _crtTopRight, Cursors.SizeNESW, CORNER_TYPE.RESIZE);
            BuildCorner(ref _crtBottomLeft, Cursors.SizeNESW, CORNER_TYPE.RESIZE);
            BuildCorner(ref _crtBottomRight, Cursors.SizeNWSE, CORNER_TYPE.RESIZE);


            // Register Event handler
            _crtBottom.DragDelta += new DragDeltaEventHandler(HandleBottom);
            // Corner thumbs go to the resize overload of HandleThumb with their own corner; only
            // the bottom thumb is wired to the move overload.
            _crtBottomLeft.DragDelta += new DragDeltaEventHandler(HandleBottomLeft);
            _crtBottomRight.DragDelta += new DragDeltaEventHandler(HandleBottomRight);
            _crtTopLeft.DragDelta += new DragDeltaEventHandler(HandleTopLeft);
            _crtTopRight.DragDelta += new DragDeltaEventHandler(HandleTopRight);

            // To get real BitmapSource value
            this.RealBitmapSource = RealBitmapSource;
            // Kept for the crop methods: ResizeImage supplies the displayed source and the render
            // size, and RealBitmapSource supplies the full-size pixels the crop is mapped onto.
            this.ResizeImage = ResizeImage;


            // Keeps the crop rectangle inside the image whenever the image is resized or laid out
            // again.
            if (ResizeImage != null)
                this.ResizeImage.SizeChanged += new SizeChangedEventHandler(AdornedElement_SizeChanged);
        }

        #region Event Handler Region

        // handle the changing shape(whole) when it is moving
        void HandleThumb(double dx, double dy)
        {
            // Moves the rectangle by the drag delta without changing its size, then clamps it
            // inside the adorned image's render size.
            Rect rc = _prCropMask.RectInterior;

            double left;
            if (dx == 0d)
            {
                left = rc.Left;
            }
            else
            {
                left = rc.Left + dx;
            }

            double top;
            if (dy == 0d)
            {
                top = rc.Top;
            }
            else
            {
                top = rc.Top + dy;
            }

            Console.WriteLine("- Adorned Width = {0} Adorned Height = {1} \n --> RcInterior Left = {2} RcInterior Top = {3}\n --> RcInterior Width = {4} RcInterior Height = {5}\n",
                ResizeImage.RenderSize.Width, ResizeImage.RenderSize.Height, left, top, rc.Width, rc.Height);


            // Left and top are clamped at zero first and right and bottom afterwards, so the
            // second clamp wins; with a 400-wide image and a 100-wide rectangle dragged to left
            // 350, left becomes 300.
            if (left < 0) left = 0.0d;
            if (top < 0) top = 0.0d;


            if (left + rc.Width > ResizeImage.RenderSize.Width) left = ResizeImage.RenderSize.Width - rc.Width;
            if (top + rc.Height > ResizeImage.RenderSize.Height) top = ResizeImage.RenderSize.Height - rc.Height;




            // Width and height are carried over unchanged, so a move never resizes the crop.
            rc = new Rect(left, top, rc.Width, rc.Height);

            _prCropMask.RectInterior = rc;
            // Thumbs are repositioned from the stored rectangle and the event is raised only after
            // the new rectangle is in place, so CropChanged handlers read the updated
            // ClippingRectangle.
            SetThumbs(_prCropMask.RectInterior);
            RaiseEvent(new RoutedEventArgs(CropChangedEvent, this));


        }

        // handle the changing shape(corner) when size is changing
        void HandleThumb(CORNER_PRESSED cornerPressed, double dx, double dy)
        {
            // Resizes the rectangle by one fixed step per drag event, keeping its aspect ratio and
            // its centre; pluseFlag records that the step grows the rectangle, which turns on the
            // edge checks below.
            Rect rc = _prCropMask.RectInterior;
            bool pluseFlag = false;
            double left = rc.X;
            double top = rc.Y;
            double width = rc.Width;
            double hight = rc.Height;

            double size_ = width;
            // ratio is width over height; it is used below to derive the new height from the new
            // width, so the shape never changes.
            double ratio = width / hight;

            // flow speed
            if (dx > 0)
            {
                // Only the sign of each delta survives: any positive drag becomes
                // +RESIZE_PERCENTAGE and anything else, zero included, becomes its negative, so a
                // faster drag does not give a larger step.
                dx = Constants.RESIZE_PERCENTAGE;
            }
            else
            {
                dx = -Constants.RESIZE_PERCENTAGE;
            }
            if (dy > 0)
            {
                dy = Constants.RESIZE_PERCENTAGE;
            }
            else
            {
                dy = -Constants.RESIZE_PERCENTAGE;
            }


            double absMxMn;


            // Since dx and dy are now each plus or minus the same step, every branch changes the
            // width by that step's magnitude. What differs per corner is which direction grows: a
            // corner grows only when dragged diagonally outward (top-left: left and up, top-right:
            // right and up, bottom-left: left and down, bottom-right: right and down), and every
            // other direction shrinks.
            switch (cornerPressed)
            {
                case CORNER_PRESSED.TOP_LEFT:
                    //---------------------------------------------------
                    if (dx >= 0 || dy >= 0)
                    {
                        absMxMn = Math.Abs(Math.Max(dx, dy));
                        size_ = width - absMxMn;
                    }
                    else if (dx < 0 || dy < 0)
                    {
                        absMxMn = Math.Abs(Math.Min(dx, dy));
                        size_ = width + absMxMn;
                        pluseFlag = true;
                    }

                    break;
                //---------------------------------------------------
                case CORNER_PRESSED.TOP_RIGHT:

                    if (dx <= 0 || dy >= 0)
                    {
                        absMxMn = Math.Abs(Math.Max(dx, dy));
                        size_ = width - absMxMn;
                    }
                    else if (dx > 0 || dy < 0)
                    {
                        absMxMn = Math.Abs(Math.Min(dx, dy));
                        size_ = width + absMxMn;
                        pluseFlag = true;
                    }

                    break;
                //---------------------------------------------------
                case CORNER_PRESSED.BOTTOM_LEFT:
                    //--------------------------------------------------

                    if (dx >= 0 || dy <= 0)
                    {
                        absMxMn = Math.Abs(Math.Max(dx, dy));
                        size_ = width - absMxMn;
                    }
                    else if (dx < 0 || dy > 0)
                    {
                        absMxMn = Math.Abs(Math.Min(dx, dy));
                        size_ = width + absMxMn;
                        pluseFlag = true;
                    }

                    break;
                //--------------------------------------------------
                case CORNER_PRESSED.BOTTOM_RIGHT:

                    if (dx <= 0 || dy <= 0)
                    {
                        absMxMn = Math.Abs(Math.Max(dx, dy));
                        size_ = width - absMxMn;
                    }
                    else if (dx > 0 || dy > 0) // when cropMask's width is increasing 
                    {
                        absMxMn = Math.Abs(Math.Min(dx, dy));
                        size_ = width + absMxMn;
                        pluseFlag = true;
                    }

                    break;
            }

            // The new height follows the kept ratio, and the offsets move the origin by half the
            // size change so the rectangle scales about its centre: a 200×100 rectangle grown to
            // width 210 becomes 210×105, with left moved by −5 and top by −2.5.
            double height = size_ / ratio;
            double offSetX = left + (width - size_) / 2; // to compensate left,right
            double offSetY = top + (hight - height) / 2;

            Rect rrc = new Rect(offSetX, offSetY, size_, height); // new rect. to the paint

            //-----------------------------------------------------------------
            // to sort out the bound
            if (rrc.Width <= ResizeImage.RenderSize.Width * Constants.CROP_MIN_WIDTH_PERCENTAGE)
            {
                // Each rejected case restores the old rectangle rc, so an out-of-range step is
                // simply ignored: too narrow for CROP_MIN_WIDTH_PERCENTAGE of the image width, or
                // within one unit of the image's full width or height.
                rrc = rc;
            }
            else if (rrc.Width >= ResizeImage.RenderSize.Width - 1)
            {
                rrc = rc;
            }
            else if (rrc.Height >= ResizeImage.RenderSize.Height - 1)
            {
                rrc = rc;
            }
            else if (pluseFlag) // when cropMask's width is increasing 
            {
                // Only a growing step can cross the image edges, since a shrink about the centre
                // stays inside the old rectangle; growth that would leave the image, with a
                // one-unit margin on the right and bottom, is discarded.
                if (rrc.Width + offSetX > ResizeImage.RenderSize.Width - 1 || offSetX < 0 || offSetY < 0
                    || rrc.Height + offSetY > ResizeImage.RenderSize.Height - 1)
                {
                    rrc = rc;
                }
            }

            //---------------------------------------------------------
            _prCropMask.RectInterior = rrc;
            SetThumbs(_prCropMask.RectInterior);
            RaiseEvent(new RoutedEventArgs(CropChangedEvent, this));
        }

 
        /// <summary>
        /// Drag handler for the bottom thumb: passes the drag deltas unchanged to the move
        /// overload.
        /// </summary>
        void HandleBottom(Object sender, DragDeltaEventArgs args)
        {
            CropThumb _thumb;
            _thumb = sender as CropThumb;

            if (_thumb != null)
            {
                HandleThumb(args.HorizontalChange, args.VerticalChange);

            }
            else Console.WriteLine("Sender is not Thumb");
        }

        /// <summary>
        /// Corner handlers differ only in the corner they pass; senders that are not a CropThumb
        /// are ignored.
        /// </summary>
        void HandleBottomLeft(Object sender, DragDeltaEventArgs args)
        {
            CropThumb _thumb;
            _thumb = sender as CropThumb;

            if (_thumb != null)
            {
                HandleThumb(CORNER_PRESSED.BOTTOM_LEFT, args.HorizontalChange, args.VerticalChange);

            }
        }
        void HandleBottomRight(Object sender, DragDeltaEventArgs args)
        {
            CropThumb _thumb;
            _thumb = sender as CropThumb;

            if (_thumb != null)
            {
                HandleThumb(CORNER_PRESSED.BOTTOM_RIGHT, args.HorizontalChange, args.VerticalChange);

            }
        }
        void HandleTopRight(Object sender, DragDeltaEventArgs args)
        {
            CropThumb _thumb;
            _thumb = sender as CropThumb;

            if (_thumb != null)
            {
                HandleThumb(CORNER_PRESSED.TOP_RIGHT, args.HorizontalChange, args.VerticalChange);

            }
        }
        void HandleTopLeft(Object sender, DragDeltaEventArgs args)
        {
            CropThumb _thumb;
            _thumb = sender as CropThumb;

            if (_thumb != null)
            {
                HandleThumb(CORNER_PRESSED.TOP_LEFT, args.HorizontalChange, args.VerticalChange);

            }
        }

        // if custom button is pressed
        public void HandleRepeatButton(RECT_MOVE_DIRECTION direction)
        {
            // INCREASE ("+") grows by one step through the bottom-right branch; DECREASE ("-")
            // shrinks by one step. The ±1 becomes ±0.85 inside.
            if (direction == RECT_MOVE_DIRECTION.INCREASE)
            {
                // Uses the bottom-right branch because there a positive pair always grows and a
                // negative pair always shrinks.
                HandleThumb(CORNER_PRESSED.BOTTOM_RIGHT, 1, 1);
            }
            else
            {
                HandleThumb(CORNER_PRESSED.BOTTOM_RIGHT, -1, -1);

            }


        }



        /// <summary>
        /// Trims the interior rectangle to the image's new render size without moving or growing
        /// it. With a new width of 300, a rectangle at left 250 and width 100 gets width 50; one
        /// starting beyond the edge collapses to zero width at that edge.
        /// </summary>
        void AdornedElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement _fe = sender as FrameworkElement;
            Rect rc = _prCropMask.RectInterior;
            bool fChanged = false;

            double _prLeft = rc.Left;
            double _prTop = rc.Top;
            double _prWidth = rc.Width;
            double _prHeight = rc.Height;

            if (rc.Left > _fe.RenderSize.Width)
            {
                _prLeft = _fe.RenderSize.Width;
                _prWidth = 0;
                fChanged = true;
            }
            if (rc.Top > _fe.RenderSize.Height)
            {
                _prTop = _fe.RenderSize.Height;
                _prHeight = 0;
                fChanged = true;
            }
            if (rc.Right > _fe.RenderSize.Width)
            {
                _prWidth = Math.Max(0, _fe.RenderSize.Width - _prLeft);
                fChanged = true;
            }
            if (rc.Bottom > _fe.RenderSize.Height)
            {
                _prHeight = Math.Max(0, _fe.RenderSize.Height - _prTop);
                fChanged = true;
            }
            // The mask is updated only when something was trimmed; the thumbs are not moved here
            // and CropChanged is not raised.
            if (fChanged) _prCropMask.RectInterior = new Rect(_prLeft, _prTop, _prWidth, _prHeight);
        }
        #endregion

        #region Setting Region

        // Crop Mask Thumb Positioning
        void SetThumbs(Rect rc)
        {
            // Centres the move thumb on the midpoint of the bottom edge and each resize thumb on
            // its corner; rectangle units serve directly as canvas positions because the canvas
            // covers the adorned element from 0,0.
            _crtBottom.SetPos(rc.Left + rc.Width / 2, rc.Bottom);
            _crtTopLeft.SetPos(rc.Left, rc.Top);
            _crtTopRight.SetPos(rc.Right, rc.Top);
            _crtBottomLeft.SetPos(rc.Left, rc.Bottom);
            _crtBottomRight.SetPos(rc.Right, rc.Bottom);
        }

        // Arranging Adorner
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The exterior is the adorned element's full render size, so the mask shades
            // everything outside the interior; the thumbs are placed from the interior rectangle
            // before the canvas is arranged over the same area.
            Rect rc = new Rect(
                0, 0, AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height);
            _prCropMask.RectExterior = rc;
            Rect rcInt = _prCropMask.RectInterior;
            _prCropMask.Arrange(rc);
            SetThumbs(rcInt);
            _cnvThumbs.Arrange(rc);
            return finalSize;
        }

        #endregion

        #region Utilitie Region
        // BitMapSource -> Cropped BitMapSource
        public BitmapSource BpsCrop()
        {
            // Margin
            Thickness mg = AdornerMargin();
            // relative coordinates
            Rect rc = _prCropMask.RectInterior;

            // Getting actual Pixels.
            System.Drawing.Point ptCrop = UnitsToPx(rc.Width, rc.Height);
            // Can be ignored.
            if (ptCrop.X == 0 || ptCrop.Y == 0)
                return null;

            // Null has already been returned if the rectangle is under one pixel at screen DPI in
            // either direction; ptCrop is then limited to the room between the rectangle's start
            // and the element's far edge, never below zero.
            System.Drawing.Point ptStart = UnitsToPx(rc.Left + mg.Left, rc.Top + mg.Top);
            System.Drawing.Point ptEnd = UnitsToPx(AdornedElement.RenderSize.Width + mg.Left, AdornedElement.RenderSize.Height + mg.Left);
            ptCrop.X = Math.Max(Math.Min(ptEnd.X - ptStart.X, ptCrop.X), 0);
            ptCrop.Y = Math.Max(Math.Min(ptEnd.Y - ptStart.Y, ptCrop.Y), 0);

            // Crop Rectangle in Pixes
            Int32Rect rcCrop = new Int32Rect((int)rc.X, (int)rc.Y, (int)rc.Width, (int)rc.Height);

            // The cast expects the Image's Source to be a BitmapSource; rcCrop uses the
            // rectangle's unit values, truncated to whole numbers, as pixel coordinates into it.
            BitmapSource bs = (BitmapSource)ResizeImage.Source;

            // When the rectangle fits within the source's pixel size a CroppedBitmap over it is
            // returned, otherwise the whole source; with a 500-pixel-wide source and rcCrop at X
            // 450, width 100, the whole source comes back.
            if ((rcCrop.X + rcCrop.Width) <= bs.PixelWidth
                && (rcCrop.Y + rcCrop.Height) <= bs.PixelHeight)
            {
                return new CroppedBitmap(bs, rcCrop);
            }
            else
            {
                return bs;
            }
        }

        /// <summary>
        /// Maps the crop onto RealBitmapSource by proportion: each coordinate becomes a percentage
        /// of the displayed source's Width or Height, then is scaled by the real bitmap's pixel
        /// size.
        /// </summary>
        public BitmapSource GetCropImageFromRealSize()
        {
            // Margin
            Thickness mg = AdornerMargin();
            // relative coordinates
            Rect rc = _prCropMask.RectInterior;

            // Getting actual Pixels.
            System.Drawing.Point ptCrop = UnitsToPx(rc.Width, rc.Height);
            // Can be ignored.
            if (ptCrop.X == 0 || ptCrop.Y == 0)
                return null;

            System.Drawing.Point ptStart = UnitsToPx(rc.Left + mg.Left, rc.Top + mg.Top);
            System.Drawing.Point ptEnd = UnitsToPx(AdornedElement.RenderSize.Width + mg.Left, AdornedElement.RenderSize.Height + mg.Left);
            ptCrop.X = Math.Max(Math.Min(ptEnd.X - ptStart.X, ptCrop.X), 0);
            ptCrop.Y = Math.Max(Math.Min(ptEnd.Y - ptStart.Y, ptCrop.Y), 0);

            // Crop Rectangle in Pixes
            Int32Rect rcCrop = new Int32Rect((int)rc.X, (int)rc.Y, (int)rc.Width, (int)rc.Height);

            // resizedImage source
            BitmapSource resizedImage = (BitmapSource)ResizeImage.Source;

            // x,y,width,height in percent
            double x_percent = (rcCrop.X * 100) / resizedImage.Width;
            // Width and Height of a BitmapSource are in device-independent units. Example: X 100
            // on a 400-wide source is 25%, which on a 1600-pixel real bitmap gives x_d 400; the
            // int casts truncate.
            double y_percent = (rcCrop.Y * 100) / resizedImage.Height;
            double width_percent = (rcCrop.Width * 100) / resizedImage.Width;
            double height_percent = (rcCrop.Height * 100) / resizedImage.Height;

            // cropped (percent based)
            int x_d = (int)((x_percent * RealBitmapSource.PixelWidth) / 100);
            int y_d = (int)((y_percent * RealBitmapSource.PixelHeight) / 100);
            int width_d = (int)((width_percent * RealBitmapSource.PixelWidth) / 100);
            int height_d = (int)((height_percent * RealBitmapSource.PixelHeight) / 100);

            // crop rectangle on the real size image
            Int32Rect CroppedRealSizeImg = new Int32Rect(x_d, y_d, width_d, height_d);

            // Returns a CroppedBitmap over the full-size source rather than the displayed one.
            return new CroppedBitmap(RealBitmapSource, CroppedRealSizeImg);
        }



        // Get adorned element's Margin.
        private Thickness AdornerMargin()
        {
            // Falls back to a zero margin when the adorned element is not a FrameworkElement.
            Thickness mg = new Thickness(0);
            if (AdornedElement is FrameworkElement)
            {
                FrameworkElement fe = AdornedElement as FrameworkElement;
                mg = fe.Margin;
            }
            return mg;
        }

        // builds corner.
        void BuildCorner(ref CropThumb crt, Cursor crs, CORNER_TYPE type)
        {
            // The ref parameter lets BuildCorner assign the caller's field directly; an already
            // created thumb is left as is, so a repeated call adds nothing.
            if (crt != null) return;

            // The move thumb and the resize thumbs take their sizes from separate constants.
            if (type == CORNER_TYPE.MOVE) crt = new CropThumb(Constants.CPX_THUMB_WIDTH_MOVE);
            else crt = new CropThumb(Constants.CPX_THUMB_WIDTH_RESIZE);

            crt.Cursor = crs;
            // Adding the thumb to the canvas makes it visible and lets SetThumbs position it with
            // Canvas.Left and Canvas.Top.
            _cnvThumbs.Children.Add(crt);
        }

        // Deice Independent Unit to Pixel
        System.Drawing.Point UnitsToPx(double x, double y)
        {
            // Converts device-independent units (1/96 inch) to screen pixels with the DPI read
            // once in the static constructor, truncating: 100 units at 144 DPI give 150 pixels.
            return new System.Drawing.Point((int)(x * s_dpiX / 96), (int)(y * s_dpiY / 96));
        }
        #endregion

        #region Override Region

        /// <summary>
        /// Runs once before the type is first used: registers the bubbling CropChanged event, makes
        /// this class an owner of Shape.FillProperty with its own default brush and change
        /// callback, and caches the screen DPI.
        /// </summary>
        static CroppingAdorner()
        {
            // To controll event.
            CropChangedEvent = EventManager.RegisterRoutedEvent
                ("CropChanged", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(CroppingAdorner));

            // To handling outside region with color.
            FillProperty = System.Windows.Shapes.Shape.FillProperty.AddOwner(typeof(CroppingAdorner));

            Color clr = Colors.Red;
            // A Graphics created for a zero window handle reports the screen's DPI; it is disposed
            // right after the two values are read.
            using (System.Drawing.Graphics _gr = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero))
            {
                s_dpiX = _gr.DpiX;
                s_dpiY = _gr.DpiY;
            }
            // Alpha 80 of 255 makes the default shade translucent so the image stays visible
            // outside the crop; Color is a struct, so this changes the local copy before it goes
            // into the brush.
            clr.A = 80;
            FillProperty.OverrideMetadata(typeof(CroppingAdorner), new PropertyMetadata(new SolidColorBrush(clr), FillPropChanged));

        }

        // get visual child elememt count
        protected override int VisualChildrenCount
        {
            get
            {
                // Counts exactly what the constructor added to _vc: the mask and the thumbs
                // canvas.
                return _vc.Count;
            }
        }

        // get visual child elemments
        protected override Visual GetVisualChild(int index)
        {
            // Index 0 is the mask and index 1 the canvas, matching the order in which the
            // constructor adds them.
            return _vc[index];
        }
        #endregion

        private Image ResizeImage;

        private BitmapSource RealBitmapSource;


    }

}
