/*
 * Hosts an interactive crop rectangle over an animated image and keeps it in step with
 * CropViewModel.Rect in image pixels. Once the animation loads, a CropService built on lg draws
 * the rectangle. It reports each change through OnCropAreaChanged, which stores the displayed rect
 * in rec and converts it to pixels using the shared zoom factor and DpiRatio. When the box
 * resizes, rec is rescaled by the change in zoom. The ratio combo box reshapes the area, and the
 * width and height text boxes push typed sizes back through InitArea, while mouse button presses
 * on the root grid are forwarded to the service's adorner.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GifClient.CropServices;
using GifClient.Ext;
using GifClient.ViewModels;

namespace GifClient.Views
{
    /// <summary>
    /// CropView.xaml 的交互逻辑
    /// </summary>
    public partial class CropView : UserControl
    {
        /// <summary>
        /// Read once, right after InitializeComponent, so a DataContext replaced later is not
        /// picked up here.
        /// </summary>
        private readonly CropViewModel ViewModel;
        public CropView()
        {
            InitializeComponent();
            ViewModel = (DataContext as CropViewModel)!;

            vbox.SizeChanged += Vbox_SizeChanged;

            Loaded += (s, e) =>
            {
                // A zero Resolution is filled from the control's vertical DPI on load; a non-zero
                // value is kept as it is.
                if (ViewModel.Resolution == 0)
                {
                    ViewModel.Resolution = VisualTreeHelper.GetDpi(this).PixelsPerInchY;
                }
                // Clearing the service on each load makes the next img_AnimationLoaded build a new
                // CropService against lg.
                CropService = null!;
            };
        }
        public CropService CropService { get; private set; }

        private void Grid_Drop(object sender, DragEventArgs e) => ViewModel.DropUploadCmd.Execute(e);

        private void Grid_DragEnter(object sender, DragEventArgs e) => ViewModel.DragEnterCmd.Execute(e);

        private void RootGrid_OnMouseLeftButtonDown(object? sender, MouseButtonEventArgs e)
        {
            // The adorner handles the press; while no service exists the event is simply dropped.
            CropService?.Adorner.RaiseEvent(e);
        }

        private void RootGrid_MouseLeftButtonUp(object? sender, MouseButtonEventArgs e)
        {
            CropService?.Adorner.RaiseEvent(e);
        }
        private void Vbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double z = vbox.GetScaleFactor();
            if (z > 0)
            {
                // factor is the ratio of the new scale to the old one; e.g. zoom 0.5 becoming 1.0
                // gives 2, turning rec (10,10,40,30) into (20,20,80,60) so the area stays on the
                // same image region.
                var factor = z / zoom;
                zoom = z;
                var r = rec.Rect;
                if (!r.IsEmpty)
                {
                    r.X *= factor;
                    r.Y *= factor;
                    r.Width *= factor;
                    r.Height *= factor;
                    CropService?.InitArea(r);
                }
            }
        }

        /// <summary>
        /// Display-to-image scale of vbox; it is static, so it is shared by every CropView. It
        /// starts as NaN, and since NaN &gt; 0 is false, OnCropAreaChanged ignores changes until a
        /// size change sets a positive value.
        /// </summary>
        private static double zoom = double.NaN;
        private void OnCropAreaChanged(Rect rect)
        {
            if (zoom > 0)
            {
                // rec keeps the area in display units; only the scaled copies below reach the view
                // model and the size boxes.
                rec.Rect = rect;

                // Display units divided by zoom and multiplied by DpiRatio give image pixels; e.g.
                // a width of 150 at zoom 0.5 with DpiRatio 1 becomes 300. Convert.ToInt32 rounds
                // halves to the nearest even number.
                int w = Convert.ToInt32(rect.Width / zoom * ViewModel.DpiRatio);
                int h = Convert.ToInt32(rect.Height / zoom * ViewModel.DpiRatio);
                int x = Convert.ToInt32(rect.Left / zoom * ViewModel.DpiRatio);
                int y = Convert.ToInt32(rect.Top / zoom * ViewModel.DpiRatio);
                ViewModel.Rect = new System.Windows.Int32Rect(x, y, w, h);
                rw.Text = w.ToString();
                rh.Text = h.ToString();
            }
        }
        /// <summary>
        /// Last accepted texts of the width and height boxes, used to skip repeated events and to
        /// restore a rejected entry.
        /// </summary>
        private string lastWidthText;
        private string lastHeightText;

        private void img_AnimationLoaded(object sender, RoutedEventArgs e)
        {
            if (CropService == null)
            {
                // The service calls OnCropAreaChanged whenever its area changes.
                CropService = new CropService(lg, OnCropAreaChanged);
            }

            _ = Task.Run(async () =>
            {
                bool b = true;
                // Polls every 30 ms off the UI thread until img has a layout width, so the area
                // below is computed only after layout has run.
                do
                {
                    b = Application.Current.Dispatcher.Invoke(() => this.img.ActualWidth == 0);
                    await Task.Delay(30);
                } while (b);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Rect r;
                    // With no stored crop the area defaults to the middle 60% of lg in each
                    // direction; otherwise the existing rec is restored.
                    if (ViewModel.Rect.IsEmpty)
                    {
                        r = new Rect(lg.ActualWidth * 0.2,
                        lg.ActualHeight * 0.2,
                        lg.ActualWidth * 0.6,
                        lg.ActualHeight * 0.6);
                    }
                    else
                    {
                        r = rec.Rect;
                    }


                    CropService.InitArea(r);
                    // The ring is hidden once the area has been placed.
                    ring.Visibility = Visibility.Hidden;
                });
            });
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CropService == null)
            {
                return;
            }
            // Tags are "0" for free cropping or "w:h" ratio strings.
            string tag = (e.AddedItems[0] as ComboBoxItem).Tag.ToString();
            if (tag == "0")
            {
                CropService?.SetRatio(0, 0);
            }
            else
            {
                string[] s = tag.Split(':');
                CropService?.SetRatio(Convert.ToInt32(s[0]), Convert.ToInt32(s[1]));
                double ratio = Convert.ToInt32(s[0]) / Convert.ToDouble(s[1]);
                // Keeps the current width and derives the height, shrinking the width instead if
                // the height would exceed the current one; e.g. 16:9 on a 320×100 area gives
                // height 180, over 100, so the result is about 177.8×100 at the same position.
                Rect r = CropService.GetCroppedArea().CroppedRectAbsolute;
                double w = r.Width;
                double h = w / ratio;
                if (h > r.Height)
                {
                    h = r.Height;
                    w = h * ratio;
                }
                r.Size = new Size(w, h);
                CropService?.InitArea(r);
            }
        }

        private void rw_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;

            // Non-digits are stripped and written back; that assignment raises this handler again
            // with the cleaned text, so this pass stops here with the caret moved to the end.
            Regex regex = new Regex(@"[^\d]");
            string ts = regex.Replace(box.Text, "");
            if (ts != box.Text)
            {
                box.Text = ts;
                box.Select(box.Text.Length, 0);
                return;
            }

            // Text equal to the last accepted value means nothing changed, which also covers the
            // event raised by a restore.
            if (lastWidthText == box.Text)
            {
                return;
            }

            double maxWidth = img.ActualWidth;
            double left = ViewModel.Rect.X;
            double maxHeight = img.ActualHeight;
            double top = ViewModel.Rect.Y;

            string tag = (cobRatio.SelectedItem as ComboBoxItem).Tag.ToString()!;
            double size = 1;
            // Empty or blank text counts as a size of 1.
            if (!string.IsNullOrWhiteSpace(box.Text))
            {
                size = Convert.ToDouble(box.Text);
            }
            Rect r = rec.Rect;
            if (tag == "0")
            {
                // A width reaching past img's actual width from the current left edge is rejected
                // by restoring the last accepted text.
                if (left + size > maxWidth)
                {
                    box.Text = lastWidthText;
                    box.Select(box.Text.Length, 0);
                    return;
                }
                r.Width = size * zoom;
            }
            else
            {
                string[] s = tag.Split(':');
                double ratio = Convert.ToInt32(s[0]) / Convert.ToDouble(s[1]);
                // With a ratio the height follows the width; e.g. 4:3 and a width of 400 gives
                // 300, which is checked against the bottom edge.
                double height = size / ratio;
                if (top + height > maxHeight)
                {
                    box.Text = lastWidthText;
                    box.Select(box.Text.Length, 0);
                    return;
                }
                // Setting rh.Text raises rh_TextChanged, which works out a width from this height.
                rh.Text = Convert.ToInt32(height).ToString();

                // Typed sizes are multiplied by zoom to turn them back into display units before
                // InitArea.
                r.Width = size * zoom;
                r.Height = height * zoom;
            }
            lastWidthText = box.Text;

            CropService?.InitArea(r);
        }

        private void rh_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;

            Regex regex = new Regex(@"[^\d]");
            string ts = regex.Replace(box.Text, "");
            if (ts != box.Text)
            {
                box.Text = ts;
                box.Select(box.Text.Length, 0);
                return;
            }
            // Mirrors rw_TextChanged with the axes swapped; with a ratio the width follows, e.g.
            // 4:3 and a height of 300 gives a width of 400.
            if (lastHeightText == box.Text)
            {
                return;
            }
            double maxWidth = img.ActualWidth;
            double left = ViewModel.Rect.X;
            double maxHeight = img.ActualHeight;
            double top = ViewModel.Rect.Y;

            string tag = (cobRatio.SelectedItem as ComboBoxItem).Tag.ToString()!;
            Rect r = rec.Rect;
            double size = 1;
            if (!string.IsNullOrWhiteSpace(box.Text))
            {
                size = Convert.ToDouble(box.Text);
            }
            if (tag == "0")
            {
                if (top + size > maxHeight)
                {
                    box.Text = lastHeightText;
                    box.Select(box.Text.Length, 0);
                    return;
                }
                r.Height = size * zoom;
            }
            else
            {
                string[] s = tag.Split(':');
                double ratio = Convert.ToInt32(s[0]) / Convert.ToDouble(s[1]);
                double width = size * ratio;
                if (left + width > maxWidth)
                {
                    box.Text = lastHeightText;
                    box.Select(box.Text.Length, 0);
                    return;
                }
                rw.Text = Convert.ToInt32(width).ToString();

                r.Height = size * zoom;
                r.Width = width * zoom;
            }
            lastHeightText = box.Text;

            CropService?.InitArea(r);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // An empty rec is skipped by Vbox_SizeChanged, so nothing is rescaled on resize after
            // clearing.
            rec.Rect = Rect.Empty;
            CropService?.Clear();
        }
    }
}
