/*
 * Shows one image inside a templated canvas, chosen through a file dialog or set through Source,
 * scaled so it covers the whole canvas and can be zoomed, rotated and panned. Changing Source
 * resets zoom and angle. Once the control is loaded, it also calls UpdatePlacement.
 * UpdatePlacement loads the bitmap once, computes the cover scale, positions the image and its
 * clip rectangle, decides which axes overflow, and copies the placement into the PzLayItem taken
 * from Tag. The mouse handlers then pan the image along the overflowing axes while keeping the
 * canvas covered. Every step uses template parts looked up in OnApplyTemplate, so that method must
 * run first.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using XamlAnimatedGif;

namespace GifClient.Controls
{
    [TemplatePart(Name = PART_Button_Add, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_Img, Type = typeof(Image))]
    [TemplatePart(Name = PART_Grid_Add, Type = typeof(Grid))]
    [TemplatePart(Name = PART_Canvas_Img, Type = typeof(Canvas))]
    [TemplatePart(Name = PART_Geometry1, Type = typeof(RectangleGeometry))]
    [TemplatePart(Name = PART_Geometry2, Type = typeof(RectangleGeometry))]
    [TemplatePart(Name = PART_RotateTransform, Type = typeof(RotateTransform))]
    [TemplatePart(Name = PART_ScaleTransform, Type = typeof(ScaleTransform))]
    public class ColRowControl : System.Windows.Controls.Control
    {

        /// <summary>
        /// Source holds a file path; a change runs SourcePropertyChanged, which resets Scale and
        /// Angle and makes the bitmap load again.
        /// </summary>
        public static readonly DependencyProperty SourceProperty;
        public static readonly DependencyProperty SelectedProperty;
        /// <summary>
        /// Angle is in degrees and is passed straight to the rotate transform; values that are not
        /// multiples of 180 swap the image's width and height when fitting.
        /// </summary>
        public static readonly DependencyProperty AngleProperty;
        /// <summary>
        /// Scale is a percentage applied on top of the cover-fit scale, so the default 100 shows
        /// the image exactly covering the canvas and 200 doubles it.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty;


        private const string PART_Button_Add = "PART_Button_Add";
        private const string PART_Img = "PART_Img";
        private const string PART_Grid_Add = "PART_Add_c";
        private const string PART_Canvas_Img = "PART_Canvas_Img";
        private const string PART_Geometry1 = "PART_Geometry1";
        private const string PART_Geometry2 = "PART_Geometry2";
        private const string PART_RotateTransform = "PART_RotateTransform";
        private const string PART_ScaleTransform = "PART_ScaleTransform";
        private ButtonBase buttonAdd;
        private Image img;
        private Grid addGrid;
        private Canvas canvasImg;
        private RectangleGeometry geometry1;
        private RectangleGeometry geometry2;
        private RotateTransform rotateTransform;
        private ScaleTransform scaleTransform;
        /// <summary>
        /// Placement record read from Tag; UpdatePlacement and the drag handlers write the image
        /// offset, canvas size, final scale and angle into it.
        /// </summary>
        private PzLayItem data;
        /// <summary>
        /// Becomes true after the first UpdatePlacement and false again when Source is cleared; the
        /// Angle, Scale, size and mouse handlers do nothing until it is true.
        /// </summary>
        private bool isSetImg;

        /// <summary>
        /// Axes along which the scaled image is larger than the canvas and can therefore be
        /// dragged: "x", "y", "xy", or empty when it fits on both.
        /// </summary>
        private string moveAxes = string.Empty;

        /// <summary>
        /// True only between a left-button press on a placed image and its release.
        /// </summary>
        private bool isMove;
        public delegate void SelectedEvent(object sender);
        public delegate void InitSourceEvent(bool b);
        public event SelectedEvent OnSelected;
        public event InitSourceEvent OnInitSource;
        /// <summary>
        /// Last mouse position in canvas coordinates; each move works from the delta since this
        /// point and then replaces it, so panning is incremental.
        /// </summary>
        private Point startPosition;
        /// <summary>
        /// Decoded bitmap kept until Source changes; its pixel size drives every scale calculation.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage bi;
        /// <summary>
        /// Cover-fit scale before the Scale percentage is applied.
        /// </summary>
        private double _scale = 1;

        static ColRowControl()
        {
            SourceProperty = DependencyProperty.Register(nameof(Source), typeof(string), typeof(ColRowControl),
                new PropertyMetadata(null, OnSourcePropertyChanged));
            SelectedProperty = DependencyProperty.Register(nameof(Selected), typeof(bool), typeof(ColRowControl),
                new PropertyMetadata(false));
            AngleProperty = DependencyProperty.Register(nameof(Angle), typeof(double), typeof(ColRowControl),
                new PropertyMetadata(0.0, OnAnglePropertyChanged));
            ScaleProperty = DependencyProperty.Register(nameof(Scale), typeof(double), typeof(ColRowControl),
               new PropertyMetadata(100.0, OnScalePropertyChanged));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColRowControl),
                new FrameworkPropertyMetadata(typeof(ColRowControl)));
        }
        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
        public bool Selected
        {
            get => (bool)GetValue(SelectedProperty);
            set => SetValue(SelectedProperty, value);
        }
        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }
        /// <summary>
        /// Rotation only re-lays out once an image is placed; before that the value is picked up by
        /// the next UpdatePlacement.
        /// </summary>
        static void OnAnglePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as ColRowControl;
            if (!obj.isSetImg)
            {
                return;
            }
            obj.UpdatePlacement();
        }
        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }
        static void OnScalePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as ColRowControl;
            if (!obj.isSetImg)
            {
                return;
            }
            obj.UpdatePlacement();
        }

        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ColRowControl;
            var s = e.NewValue as string;
            control.SourcePropertyChanged(s);
        }


        /// <summary>
        /// Scale and Angle are reset before bi is cleared, and clearing bi makes the next
        /// UpdatePlacement decode the new file instead of reusing the previous bitmap.
        /// </summary>
        private void SourcePropertyChanged(string s)
        {
            Scale = 100;
            Angle = 0;
            bi = null;
            // Before loading, the canvas has no measured size, so placement is deferred to the
            // Loaded event, which reads Source at that time rather than s.
            if (!IsLoaded)
            {
                Loaded += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(Source))
                    {
                        addGrid.Visibility = Visibility.Hidden;
                        UpdatePlacement();
                    }
                };
            }
            else
            {
                // An empty path shows the add grid again, drops the image and clears isSetImg so
                // the mouse and property handlers stop acting.
                if (string.IsNullOrEmpty(s))
                {
                    addGrid.Visibility = Visibility.Visible;
                    isSetImg = false;
                    img.Source = null;
                }
                else
                {
                    addGrid.Visibility = Visibility.Hidden;
                    UpdatePlacement();
                }
            }
            // Listeners learn whether the control now holds an image; this fires on every change,
            // including before loading.
            OnInitSource?.Invoke(!string.IsNullOrEmpty(s));
        }
        /// <summary>
        /// Multiselect is on, but only FileName, the first selected file, is used; SetCurrentValue
        /// changes Source without removing a binding on it, and the control then marks itself
        /// selected and notifies OnSelected.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog()
            {
                Multiselect = true,
                Filter = "image|*.png;*.jpg;*.jpeg;*.bmp;*.gif",
            };
            // ShowDialog returns null or false when cancelled, and either leaves the current image
            // unchanged.
            if (!openFileDialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }
            SetCurrentValue(SourceProperty, openFileDialog.FileName);
            Selected = true;
            OnSelected?.Invoke(this);
        }
        /// <summary>
        /// Looks up every template part by name; the casts give null for a missing or wrongly typed
        /// part, and the handlers wired here and UpdatePlacement expect all of them to be present.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            buttonAdd = GetTemplateChild(PART_Button_Add) as ButtonBase;
            img = GetTemplateChild(PART_Img) as Image;
            addGrid = GetTemplateChild(PART_Grid_Add) as Grid;
            canvasImg = GetTemplateChild(PART_Canvas_Img) as Canvas;
            geometry1 = GetTemplateChild(PART_Geometry1) as RectangleGeometry;
            geometry2 = GetTemplateChild(PART_Geometry2) as RectangleGeometry;
            rotateTransform = GetTemplateChild(PART_RotateTransform) as RotateTransform;
            scaleTransform = GetTemplateChild(PART_ScaleTransform) as ScaleTransform;

            img.IsVisibleChanged += Img_IsVisibleChanged;
            buttonAdd.Click += OnButtonClick;
            this.SizeChanged += ColRowControl_SizeChanged;
            // Tag is read here and again in UpdatePlacement while data is still null, so a
            // PzLayItem assigned after the template is applied is still picked up.
            data = this.Tag as PzLayItem;

        }

        private void Img_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// A resize changes the canvas size, so an already placed image is refitted to keep the
        /// canvas covered.
        /// </summary>
        private void ColRowControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (isSetImg)
            {
                UpdatePlacement();
            }
        }
        /// <summary>
        /// Works from the canvas's actual size, so it must run after layout; a canvas of zero size
        /// gives a scale of zero.
        /// </summary>
        private void UpdatePlacement()
        {
            if (data == null)
            {
                data = this.Tag as PzLayItem;
            }
            var cw = canvasImg.ActualWidth;
            var ch = canvasImg.ActualHeight;
            // The BitmapImage supplies pixel dimensions, while the XamlAnimatedGif behaviour
            // displays the file, animated GIFs included; new Uri needs an absolute path. Sizing
            // the Image to its pixel size lets the scale transform map pixels to canvas units.
            if (bi == null)
            {
                bi = SourceFrom(Source);
                AnimationBehavior.SetSourceUri(img, new Uri(Source));
                img.Width = bi.PixelWidth;
                img.Height = bi.PixelHeight;
            }
            // For a quarter-turn angle the rotated image's width is the bitmap's height, so the
            // dimensions go to GetScale swapped. Example: a 200x100 canvas and a 400x400 bitmap
            // give a cover scale of 0.5; with Scale 150 the final s is 0.75 and the image is
            // 300x300, placed at (-50, -100).
            _scale = Angle % 180 == 0 ? GetScale(cw, ch, bi.PixelWidth, bi.PixelHeight) : GetScale(cw, ch, bi.PixelHeight, bi.PixelWidth);
            var s = _scale * Scale / 100;
            var scaledWidth = bi.PixelWidth * (s);
            var scaledHeight = bi.PixelHeight * (s);
            double imgLeft = (cw - scaledWidth) / 2.0;
            double imgTop = (ch - scaledHeight) / 2.0;
            isSetImg = true;
            // geometry1 records the visible image bounds in canvas units; for a quarter turn its
            // width and height are swapped and it is centred on those swapped sizes.
            if (Angle % 180 == 0)
            {
                geometry1.Rect = new Rect(imgLeft, imgTop, scaledWidth, scaledHeight);
                data.ImgX = imgLeft;
                data.ImgY = imgTop;
            }
            else
            {
                geometry1.Rect = new Rect((cw - scaledHeight) / 2, (ch - scaledWidth) / 2, scaledHeight, scaledWidth);
                data.ImgX = (cw - scaledHeight) / 2;
                data.ImgY = (ch - scaledWidth) / 2;
            }
            // geometry2 covers the whole canvas; comparing it with geometry1 below decides which
            // axes can be panned.
            geometry2.Rect = new Rect(0, 0, cw, ch);

            // Scaling about the origin keeps the image's top-left at the Canvas.Left/Top set
            // below, while the rotation is centred on the middle of the Image element's own
            // unscaled size.
            scaleTransform.CenterX = 0;
            scaleTransform.CenterY = 0;
            scaleTransform.ScaleX = s;
            scaleTransform.ScaleY = s;
            rotateTransform.CenterX = img.ActualWidth / 2;
            rotateTransform.CenterY = img.ActualHeight / 2;
            rotateTransform.Angle = Angle;
            // Example: a 300x300 image rect in a 200x100 canvas is larger on both axes, so
            // moveAxes becomes "xy"; a rect exactly as large as the canvas on an axis does not
            // make that axis movable.
            if (geometry1.Rect.Width > geometry2.Rect.Width && geometry1.Rect.Height > geometry2.Rect.Height)
            {
                moveAxes = "xy";
            }
            else if (geometry1.Rect.Width > geometry2.Rect.Width)
            {
                moveAxes = "x";
            }
            else if (geometry1.Rect.Height > geometry2.Rect.Height)
            {
                moveAxes = "y";
            }
            else
            {
                moveAxes = string.Empty;
            }
            Canvas.SetLeft(img, imgLeft);
            Canvas.SetTop(img, imgTop);
            // ImgW and ImgH receive the canvas size, not the image size; the image's drawn size is
            // the bitmap's pixel size times ImgScale.
            if (data != null)
            {
                data.ImgW = cw;
                data.ImgH = ch;
                data.ImgScale = s;
                data.Angle = Angle;
            }
        }

        /// <summary>
        /// Ends a drag: the control returns to z-order 0, clipping hides the overflow again and the
        /// image becomes opaque; capture is released even when no image is placed.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (isSetImg)
            {
                isMove = false;
                startPosition = new Point(0, 0);
                Panel.SetZIndex(this, 0);
                canvasImg.ClipToBounds = true;
                img.Opacity = 1;
            }
            base.ReleaseMouseCapture();
        }
        /// <summary>
        /// Pressing on a placed image captures the mouse so moves and the release still arrive
        /// outside the control. It also raises the control above its siblings and turns off
        /// clipping, so the whole image shows translucently while dragging.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (!isSetImg)
            {
                return;
            }
            this.CaptureMouse();
            Selected = true;
            isMove = true;
            startPosition = e.GetPosition(canvasImg);
            Panel.SetZIndex(this, 999);
            canvasImg.ClipToBounds = false;
            img.Opacity = 0.8;
            OnSelected?.Invoke(this);

        }
        /// <summary>
        /// Each axis follows one rule: the delta is start minus current position, the clip rect and
        /// the Image element move by minus that delta, and the delta is clamped so no edge of the
        /// image enters the canvas.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (!isSetImg || moveAxes == string.Empty || !isMove)
            {
                return;
            }
            var m = e.GetPosition(canvasImg);
            if (moveAxes == "x")
            {
                var vX = startPosition.X - m.X;
                if (vX == 0)
                {
                    return;
                }
                // Moving right: if the new left edge would be above 0, the delta is cut to the
                // current left, which puts the edge exactly at 0. Example: left -30 and a 50 pixel
                // move right give 20 > 0, so the delta becomes -30 and left ends at 0.
                if (vX < 0)
                {
                    if (geometry1.Rect.Left - vX > 0)
                    {
                        vX = geometry1.Rect.Left;
                    }
                }
                else
                {
                    // Moving left: the condition holds when the new right edge would fall inside
                    // the canvas, and the delta is reduced so the right edge lands on the canvas
                    // width. Example: canvas 200, width 300, left -90 and a 20 pixel move give
                    // left -110 and right 190, so the delta becomes 10 and left ends at -100.
                    if (Math.Abs(geometry1.Rect.Left - vX - canvasImg.ActualWidth) > geometry1.Rect.Width)
                    {
                        vX = geometry1.Rect.Left + (geometry1.Rect.Width - canvasImg.ActualWidth);
                    }
                }
                Rect t = geometry1.Rect;
                t.X -= vX;
                geometry1.Rect = t;
                Canvas.SetLeft(img, Canvas.GetLeft(img) - (vX));
                // ImgX/ImgY follow the clip rect, not the Image element's Canvas.Left/Top; the two
                // can differ when the image is turned a quarter turn.
                data.ImgX = geometry1.Rect.Left;
            }
            else if (moveAxes == "y")
            {
                var my = startPosition.Y - m.Y;
                if (my == 0)
                {
                    return;
                }
                if (my < 0)
                {
                    if (geometry1.Rect.Top - my > 0)
                    {
                        my = geometry1.Rect.Top;
                    }
                }
                else
                {
                    if (Math.Abs(geometry1.Rect.Top - my - canvasImg.ActualHeight) > geometry1.Rect.Height)
                    {
                        my = geometry1.Rect.Top + (geometry1.Rect.Height - canvasImg.ActualHeight);
                    }
                }
                Rect t = geometry1.Rect;
                t.Y -= my;
                geometry1.Rect = t;
                Canvas.SetTop(img, Canvas.GetTop(img) - (my));
                data.ImgY = geometry1.Rect.Top;
            }
            else if (moveAxes == "xy")
            {
                // Both axes are clamped separately against the original geometry1 values, and the
                // combined rectangle is written back once at the end.
                Rect t = geometry1.Rect;
                var vY = startPosition.Y - m.Y;
                if (vY != 0)
                {
                    if (vY < 0)
                    {
                        if (geometry1.Rect.Top - vY > 0)
                        {
                            vY = geometry1.Rect.Top;
                        }
                    }
                    else
                    {
                        if (Math.Abs(geometry1.Rect.Top - vY - canvasImg.ActualHeight) > geometry1.Rect.Height)
                        {
                            vY = geometry1.Rect.Top + (geometry1.Rect.Height - canvasImg.ActualHeight);
                        }
                    }
                    t.Y -= vY;
                    Canvas.SetTop(img, Canvas.GetTop(img) - (vY));
                    data.ImgY = t.Top;
                }

                var vX = startPosition.X - m.X;
                if (vX != 0)
                {
                    if (vX < 0)
                    {
                        if (geometry1.Rect.Left - vX > 0)
                        {
                            vX = geometry1.Rect.Left;
                        }
                    }
                    else
                    {
                        if (Math.Abs(geometry1.Rect.Left - vX - canvasImg.ActualWidth) > geometry1.Rect.Width)
                        {
                            vX = geometry1.Rect.Left + (geometry1.Rect.Width - canvasImg.ActualWidth);
                        }
                    }
                    t.X -= vX;
                    Canvas.SetLeft(img, Canvas.GetLeft(img) - (vX));
                    data.ImgX = t.Left;
                }
                geometry1.Rect = t;
            }
            // Updated even when an axis was clamped, so the next move measures only the new
            // motion.
            startPosition = m;
        }
        /// <summary>
        /// Returns the scale at which the image covers the canvas. It first fits the height, and if
        /// the resulting width (rounded to an integer) falls short of the canvas width, it fits the
        /// width instead. Example: canvas 200x100 and image 400x400 give a height fit of 0.25 and a
        /// width of 100 &lt; 200, so the result is 0.5.
        /// </summary>
        static double GetScale(double cWidth, double cHeight, double imgWidth, double imgHeight)
        {
            double ratio = imgHeight / imgWidth;
            double s = cHeight / imgHeight;
            int newWidth = Convert.ToInt32(cHeight / ratio);
            if (newWidth < cWidth)
            {
                s = cWidth / imgWidth;

            }
            return s;
        }
        /// <summary>
        /// Same cover fit as GetScale, but it also returns the resulting width and height (rounded)
        /// and the offsets that centre them in the canvas. Example: canvas 200x100 and image
        /// 400x400 give (200, 200, 0, -50, 0.5).
        /// </summary>
        static (double w, double h, double X, double Y, double scale) ScaleWH(double cWidth, double cHeight, double imgWidth, double imgHeight)
        {
            double ratio = imgHeight / imgWidth;
            double s = cHeight / imgHeight;
            double chh = cHeight;
            double newWidth = Convert.ToInt32(chh / ratio);
            if (newWidth < cWidth)
            {
                newWidth = cWidth;
                chh = Convert.ToInt32(newWidth * ratio);
                s = cWidth / imgWidth;
            }
            double X_geometry2 = (cWidth - newWidth) / 2.0;
            double Y_geometry2 = (cHeight - chh) / 2.0;
            return (newWidth, chh, X_geometry2, Y_geometry2, s);
        }

        /// <summary>
        /// OnLoad caching decodes the whole stream during EndInit, which lets the stream close when
        /// the using block ends; FileShare.ReadWrite allows opening a file another process holds
        /// open for writing.
        /// </summary>
        private BitmapImage SourceFrom(string fileSource, Rotation rotation = Rotation.Rotate0)
        {
            using (var s = new System.IO.FileStream(fileSource, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = s;
                bitmapImage.Rotation = rotation;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }
    }
}
