/*
 * Lets the user pick a sub-range of 0..Max by dragging a window across the control's width, and
 * shows a position pointer inside it. A PuncturedRect template part draws the mask, and its
 * interior rectangle is the selection. The left and right thumbs resize it through HandleThumb and
 * the move thumb shifts it. Each change repositions the thumb grid, converts the interior's pixel
 * edges into StartTime and EndTime, and raises the bubbling CropChanged event. Pixel limits come
 * from the control's size, captured in wmax and hmax when it is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GifClient.Controls
{
   [TemplatePart(Name = PATH_Grid, Type = typeof(Grid))]
    [TemplatePart(Name = PATH_PuncturedRect, Type = typeof(PuncturedRect))]
    [TemplatePart(Name = PATH_LeftThumb, Type = typeof(Thumb))]
    [TemplatePart(Name = PATH_RightThumb, Type = typeof(Thumb))]
    [TemplatePart(Name = PATH_MoveThumb, Type = typeof(Thumb))]
    [TemplatePart(Name = PATH_Column, Type = typeof(ColumnDefinition))]
    [TemplatePart(Name = PATH_ZZ, Type = typeof(Border))]
    public sealed class CropControl : Control
    {
        private const string PATH_PuncturedRect = "PATH_PuncturedRect";
        private const string PATH_Grid = "PATH_Grid";
        private const string PATH_LeftThumb = "PATH_LeftThumb";
        private const string PATH_RightThumb = "PATH_RightThumb";
        private const string PATH_MoveThumb = "PATH_MoveThumb";
        private const string PATH_Column = "PATH_Column";
        private const string PATH_ZZ = "PATH_ZZ";
        private PuncturedRect _prCropMask;
        private Grid grid;
        private Thumb leftThumb;
        private Thumb rightThumb;
        private Thumb moveThumb;
        private ColumnDefinition column;
        private Border pointer;
        /// <summary>
        /// Pos is a position in the same units as Max; a change moves the pointer to wmax * Pos /
        /// Max without clamping it to the selection.
        /// </summary>
        public static readonly DependencyProperty PosProperty =
        DependencyProperty.Register(
            nameof(Pos),
            typeof(double),
            typeof(CropControl),
        new PropertyMetadata(0d, OnPosPropertyChanged)
    );
        public double Pos
        {
            get => (double)GetValue(PosProperty);
            set => SetValue(PosProperty, value);
        }
        private void UpdateMax(double newv, double oldv)
        {
            // 模板还没应用时还没有裁剪框
            if (_prCropMask == null) return;
            UpdateRange(_prCropMask.RectInterior);
        }
        static void OnPosPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CropControl).UpdatePointer(null);

        }
        /// <summary>
        /// Max is the value the full control width stands for; StartTime and EndTime are scaled
        /// from it.
        /// </summary>
        public static readonly DependencyProperty MaxProperty =
    DependencyProperty.Register(
        nameof(Max),
        typeof(double),
        typeof(CropControl),
        new PropertyMetadata(0d, OnMaxPropertyChanged)
    );

        public double Max
        {
            get => (double)GetValue(MaxProperty);
            set => SetValue(MaxProperty, value);
        }

        static void OnMaxPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CropControl).UpdateMax((double)e.NewValue, (double)e.OldValue);
        }
        public static readonly RoutedEvent CropChangedEvent = EventManager.RegisterRoutedEvent("CropChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CropControl));
        public event RoutedEventHandler CropChanged { add { AddHandler(CropChangedEvent, value); } remove { RemoveHandler(CropChangedEvent, value); } }

        /// <summary>
        /// StartTime and EndTime have private setters and are only changed by UpdateRange.
        /// </summary>
        public double StartTime { get; private set; }
        public double EndTime { get; private set; }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _prCropMask = GetTemplateChild(PATH_PuncturedRect) as PuncturedRect;
            grid = GetTemplateChild(PATH_Grid) as Grid;
            column = GetTemplateChild(PATH_Column) as ColumnDefinition;
            leftThumb = GetTemplateChild(PATH_LeftThumb) as Thumb;
            rightThumb = GetTemplateChild(PATH_RightThumb) as Thumb;
            moveThumb = GetTemplateChild(PATH_MoveThumb) as Thumb;
            pointer = GetTemplateChild(PATH_ZZ) as Border;
            leftThumb.DragDelta += HandleLeft;
            rightThumb.DragDelta += HandleRight;
            moveThumb.DragDelta += HandleMove;
            // The selection is reset to the full control only while EndTime is 0, so a later
            // Loaded, such as after the control is re-added to the tree, keeps the existing
            // selection.
            Loaded += (s, e) =>
            {
                if (EndTime > 0)
                {
                    return;
                }
                wmax = ActualWidth;
                hmax = ActualHeight;
                _prCropMask.RectInterior = new Rect(0, 0, wmax, hmax);
                _prCropMask.RectExterior = new Rect(0, 0, wmax, hmax);
                grid.Height = hmax + 12;

                SetThumbs(_prCropMask.RectInterior);
                UpdatePointer(0);
            };
        }
        /// <summary>
        /// Shifts the selection by the drag delta while keeping it inside the wmax by hmax area;
        /// its size never changes here. Example: wmax 400, width 100 and left 280 dragged by 50
        /// would end at 430, so left becomes 300.
        /// </summary>
        void HandleMove(object sender, DragDeltaEventArgs args)
        {
            if (sender is not Thumb)
            {
                return;
            }
            Rect rc = _prCropMask.RectInterior;
            var top = rc.Top + args.VerticalChange;
            if (top < 0)
            {
                top = 0;
            }
            else if (hmax < top + rc.Height)
            {
                top = hmax - rc.Height;
            }
            var left = rc.Left + args.HorizontalChange;
            if (left < 0)
            {
                left = 0;
            }
            else if (wmax < left + rc.Width)
            {
                left = wmax - rc.Width;
            }
            rc.X = left;
            rc.Y = top;
            _prCropMask.RectInterior = rc;
            SetThumbs(_prCropMask.RectInterior);
            UpdateRange(_prCropMask.RectInterior);
        }
        /// <summary>
        /// Control size captured on Loaded; these are the pixel bounds for every clamp and the
        /// divisor when converting pixels to range values.
        /// </summary>
        private double wmax;
        private double hmax;

        /// <summary>
        /// Left thumb: the left edge moves by dx and the width shrinks by the same amount, so the
        /// right edge stays put.
        /// </summary>
        void HandleLeft(object sender, DragDeltaEventArgs args)
        {
            if (sender is not Thumb)
            {
                return;
            }
            HandleThumb(1, 0, -1, 0, args.HorizontalChange, args.VerticalChange);
        }

        /// <summary>
        /// Right thumb: only the width changes, so the left edge stays put.
        /// </summary>
        void HandleRight(object sender, DragDeltaEventArgs args)
        {
            if (sender is not Thumb)
            {
                return;
            }
            HandleThumb(0, 0, 1, 0, args.HorizontalChange, args.VerticalChange);
        }

        /// <summary>
        /// The four multipliers say how much of each drag delta goes to left, top, width and
        /// height. The delta is then clamped so the width stays at or above 0 and the rectangle
        /// stays within 0..wmax horizontally. Example with the left thumb: width 100 and dx 150 is
        /// cut to dx 100, leaving width 0 with the left edge on the old right edge.
        /// </summary>
        void HandleThumb(double drcL, double drcT, double drcW, double drcH, double dx, double dy)
        {
            Rect rc = _prCropMask.RectInterior;
            if (rc.Width + drcW * dx < 0)
            {
                dx = -rc.Width / drcW;
            }
            if (rc.Height + drcH * dy < 0)
            {
                dy = -rc.Height / drcH;
            }
            // 不超出控件左右边界
            if (rc.Left + drcL * dx < 0)
            {
                dx = -rc.Left / drcL;
            }
            // With the left thumb drcL + drcW is 0, so the right edge cannot move and this check
            // never fires; with the right thumb it caps the right edge at wmax.
            if (rc.Right + (drcL + drcW) * dx > wmax)
            {
                dx = (wmax - rc.Right) / (drcL + drcW);
            }
            // Ensure rectangle has non-negative width & height
            rc = new Rect(rc.Left + drcL * dx, rc.Top + drcT * dy, rc.Width + drcW * dx, rc.Height + drcH * dy);
            _prCropMask.RectInterior = rc;


            SetThumbs(_prCropMask.RectInterior);
            UpdateRange(_prCropMask.RectInterior);
        }

        /// <summary>
        /// The grid holding the thumbs is placed at the selection's left edge and its column sized
        /// to the selection width, so the thumbs follow the mask.
        /// </summary>
        void SetThumbs(Rect rc)
        {
            Canvas.SetLeft(grid, rc.Left);
            column.Width = new GridLength(rc.Width);
        }

        /// <summary>
        /// Converts pixel edges to range values proportionally. Example: wmax 400, Max 10 and a
        /// selection from 100 to 300 give StartTime 2.5 and EndTime 7.5; a Pos of 9 maps to 360,
        /// and the pointer is pulled back to 300.
        /// </summary>
        private void UpdateRange(Rect rc)
        {
            StartTime = (Max * rc.Left / wmax);
            EndTime = (Max * rc.Right / wmax);
            var q = wmax * Pos / Max;
            if (q < rc.Left)
            {
                q = rc.Left;
            }
            else if (q > rc.Right)
            {
                q = rc.Right;
            }
            Canvas.SetLeft(pointer, q);
            RaiseEvent(new RoutedEventArgs(CropChangedEvent, this));

        }
        /// <summary>
        /// A given value is a pixel offset used as is; null recomputes the offset from Pos.
        /// </summary>
        private void UpdatePointer(double? v)
        {
            try
            {
                if (v.HasValue)
                {
                    Canvas.SetLeft(pointer, v.Value);
                }
                else
                {
                    Canvas.SetLeft(pointer, wmax * Pos / Max);
                }
            }
            catch
            {
            }

        }
    }
    /// <summary>
    /// Plain pair of start and end values with public setters.
    /// </summary>
    public class TimeRange
    {
        public double StartTime { get; set; }
        public double EndTime { get; set; }
    }
}
