/*
 * Draws its Text as a self-animated element in one of three styles picked by Ani: a typing reveal
 * with a blinking cursor, a glitch look built from offset colored copies clipped around a random
 * band, and a fill from an image brush that slides sideways. A DispatcherTimer runs only while the
 * element is visible; each tick advances the shared frame counter index and requests a redraw, and
 * OnRender turns index into the frame to draw. Changes to the text, font or brush go through
 * Update, which resets index, caches the text length and typeface and sizes the element to the
 * full measured text. OnRender draws with that cached typeface.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GifClient.Model;

namespace GifClient.Controls
{
    public class AniControl : FrameworkElement
    {
        /// <summary>
        /// Defaults to an empty string; each change reaches Update through OnChanged, so the
        /// animation restarts at frame 0 and the element is resized.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(AniControl), new PropertyMetadata("", OnChanged));

        /// <summary>
        /// Changing Ani restarts nothing; OnRender reads it on each draw, so the new effect appears
        /// at the next timer tick.
        /// </summary>
        public static readonly DependencyProperty AniProperty = DependencyProperty.Register(
            "Ani", typeof(Effects), typeof(AniControl), new PropertyMetadata(Effects.None, OnAniChanged));

        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register(
            "FontFamily", typeof(System.Windows.Media.FontFamily), typeof(AniControl), new PropertyMetadata(OnFontChanged));

        /// <summary>
        /// No default is given, so FontSize starts at 0 and Update skips measuring until it is set.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register(
            "FontSize", typeof(double), typeof(AniControl), new PropertyMetadata(OnChanged));

        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
            "Foreground", typeof(Brush), typeof(AniControl), new PropertyMetadata(OnChanged));

        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(AniControl), new PropertyMetadata(OnFontChanged));

        /// <summary>
        /// Ticks on the UI thread; the typing effect changes its Interval from OnRender, to 500 ms
        /// while the full text is shown and back to 100 ms when the cycle returns to empty.
        /// </summary>
        private readonly DispatcherTimer dispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// Frame counter: raised by each tick, reset to 0 by Update and read by every effect
        /// through a modulus.
        /// </summary>
        private int index;
        private ImageBrush? imageBrush;

        private int textLength;
        private Typeface typeface;

        public AniControl()
        {
            IsVisibleChanged += AniControl_IsVisibleChanged;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            dispatcherTimer.Tick += DispatcherTimer_Tick;
        }

        private void AniControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                dispatcherTimer.Start();
            else
                dispatcherTimer.Stop();
        }

        static AniControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AniControl),
                new FrameworkPropertyMetadata(typeof(AniControl)));
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Effects Ani
        {
            get => (Effects)GetValue(AniProperty);
            set => SetValue(AniProperty, value);
        }

        private static void OnAniChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }


        public System.Windows.Media.FontFamily FontFamily
        {
            get => (System.Windows.Media.FontFamily)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public Brush Foreground
        {
            get => (Brush)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        public FontWeight FontWeight
        {
            get => (FontWeight)GetValue(FontWeightProperty);
            set => SetValue(FontWeightProperty, value);
        }

        private static void OnFontChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((AniControl)o).UpdateFont();
        }

        private void UpdateFont()
        {
            Update();
        }

        private static void OnChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as AniControl)?.Update();
        }

        private void Update()
        {
            // textLength is taken before the early return below, so the typing cycle follows the
            // new Text even while FontFamily or FontSize is missing; the typeface and size then
            // stay as last measured.
            index = 0;
            textLength = Text.Length;
            if (FontFamily == null || FontSize == 0)
                return;
            typeface = new Typeface(FontFamily, FontStyles.Normal, FontWeight, FontStretches.Normal);

            var ft = new FormattedText(
                Text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                FontSize,
                Foreground,
                1);
            // The element is sized to the whole text, so layout reserves room for the full string
            // while typing shows only part, and the glitch effect centers its extra copy from this
            // Width and Height.
            Width = ft.Width;
            Height = ft.Height;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        ///     重写帮助我们绘制一些特定的东西
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var fontsize = FontSize;
            var foreground = Foreground;
            if (Ani == Effects.Typing)
            {
                
                var showText = "";
                // Example: Text "abc" gives textLength 3, so index 0, 1, 2, 3, 4, 5 shows 0, 1, 2,
                // 3, 0, 1 characters.
                var shownLength = index % (textLength + 1);
                if (shownLength == 0)
                {
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    showText = "";
                }
                else
                    showText = Text.Substring(0, shownLength);

                // The cursor toggles on every tick independently of the length, so with "abc"
                // index 5 draws "a|" and index 6 draws "ab".
                if (index % 2 == 1)
                    showText += "|";

                if (shownLength == textLength)
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                var formattedText = new FormattedText(
                    showText,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    fontsize,
                    foreground,
                    1)
                { TextAlignment = TextAlignment.Center };

                // With centered alignment the text is centered on the x of the origin, so
                // ActualWidth / 2 centers it in the element.
                drawingContext.DrawText(formattedText,
                    new Point(ActualWidth / 2, 0));
            }
            else if (Ani == Effects.Fault)
            {
                // The glitch frame sel = index % 6 picks the horizontal shift of the colored copy,
                // e.g. frame 2 shifts it 2 units right and frame 5 shifts it 4 left.
                var tickPt = new[]
                {
                    new Point(0, 0),
                    new Point(1, 0),
                    new Point(2, 0),
                    new Point(2, 0),
                    new Point(0, 0),
                    new Point(-4, 0)
                };
                // tickOffY moves the cut band by a fraction of the text height and is nonzero only
                // at frames 0 and 3; tickOff is the vertical shift of the extra copy drawn on
                // those frames.
                var tickOff = new[] { 2, 1, 0, 3, 0, 0 };
                var tickOffY = new[] { -0.3f, 0f, 0f, 0.3f, 0f, 0f };
                var formattedText = new FormattedText(
                    Text,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    fontsize,
                    foreground,
                    1);
                var sel = index % 6;
                // Random band across the text: Next excludes its upper bound, so with a text
                // height of 20 the top lies in 0 to 16 and the band is 1 or 2 units tall.
                var rect = new Rect(0, new Random().Next(0, Convert.ToInt32(formattedText.Height - 3)),
                    formattedText.Width, new Random().Next(1, 3));
                if (tickOffY[index % tickOffY.Length] != 0) rect.Offset(0, formattedText.Height * tickOffY[index % tickOffY.Length]);
                Geometry r1 = new RectangleGeometry(new Rect(0, 0, formattedText.Width, formattedText.Height));
                Geometry r2 = new RectangleGeometry(rect);
                // The clip is the full text rectangle minus the band, so both clipped draws below
                // show a gap along it.
                var geometryCombine = new CombinedGeometry(GeometryCombineMode.Exclude, r1, r2);
                // On frame 5 a translucent colored copy is drawn 3 to 5 units left of the text,
                // outside the clip.
                if (sel == 5)
                {
                    formattedText.SetForegroundBrush(
                        new SolidColorBrush(Color.FromArgb(200, 230, 70, 182))
                    );
                    drawingContext.DrawText(formattedText, new Point(new Random().Next(-5, -2), 0));
                }

                drawingContext.PushClip(geometryCombine);
                formattedText.SetForegroundBrush(
                    new SolidColorBrush(Color.FromArgb(150, 0, 230, 204))
                );
                drawingContext.DrawText(formattedText, new Point(tickPt[sel].X, tickPt[sel].Y));

                // The same FormattedText is recolored to Foreground and drawn at the origin over
                // the shifted colored copy.
                formattedText.SetForegroundBrush(foreground);
                drawingContext.DrawText(formattedText, new Point(0, 0));

                drawingContext.Pop();

                // On frames 0 and 3 one more unclipped copy in Foreground is drawn 7 units right
                // and 2 or 3 units down, placed from the center of the element's Width and Height.
                if (tickOffY[index % tickOffY.Length] != 0)
                {
                    drawingContext.PushTransform(new TranslateTransform(7, tickOff[index % tickOff.Length]));

                    drawingContext.DrawText(formattedText, new Point(Width / 2 - formattedText.Width / 2 - 2,
                        Height / 2 - formattedText.Height / 2));
                    drawingContext.Pop();
                }
            }
            else if (Ani == Effects.Gradients)
            {
                // The brush is built once and reused; it tiles the image, mirroring alternate
                // tiles, over a 1000 by 200 viewport.
                if (imageBrush == null)
                {
                    imageBrush = new ImageBrush()
                    {
                        ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/img/jb.png", UriKind.Absolute)),
                        AlignmentX = AlignmentX.Left,
                        TileMode = TileMode.FlipX,
                        Viewport = new Rect(0, 0, 1000, 200)
                    };

                }
                // The offset grows by 40 each tick and cycles every 25 ticks, from 0 to 960, which
                // makes the fill slide.
                imageBrush.RelativeTransform =
                         new TranslateTransform(40 * (index % 25), 0);
                var formattedText = new FormattedText(
                    Text,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    fontsize,
                    imageBrush,
                    1);
                drawingContext.DrawText(formattedText, new Point(0d, 0d));
            }
        }
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            lock (this)
            {
                index++;
                // Wrapping back to 0 keeps the counter far from int overflow.
                if (index > 8000000)
                    index = 0;
            }

            InvalidateVisual();
        }
    }
}
