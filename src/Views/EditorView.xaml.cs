/*
 * Zooms, pans and mirrors the editor preview through two transforms, vboxct for scale and vboxtt
 * for translation. It also passes the layout size, the flip flags and the crop control's start and
 * end times to EditorViewModel. The scale signs carry the mirroring, so zoom and reset steps
 * change only the magnitude and keep the sign. Scroll changes are copied into the translation so
 * the content moves with the scroll bars around a centered position.
 */
using GifClient.ViewModels;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
namespace GifClient.Views
{
    /// <summary>
    /// EditorView.xaml 的交互逻辑
    /// </summary>
    public partial class EditorView : UserControl
    {
        EditorViewModel vm;
        public EditorView()
        {
            InitializeComponent();
            vm = DataContext as EditorViewModel;

        }

        private void EditorView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The view model gets mgrid's actual size on every resize of the view.
            vm.SetCWH(mgrid.ActualWidth, mgrid.ActualHeight);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // When the extent grows, as after zooming in, the scroll position is centered on each
            // axis that overflows.
            if (e.ExtentWidthChange > 0 || e.ExtentHeightChange > 0)
            {

                if (e.ExtentHeight > e.ViewportHeight)
                {
                    ssc.ScrollToVerticalOffset((e.ExtentHeight - e.ViewportHeight) / 2);
                }
                if (e.ExtentWidth > e.ViewportWidth)
                {
                    ssc.ScrollToHorizontalOffset((e.ExtentWidth - e.ViewportWidth) / 2);
                }
            }
            else if (vboxct.ScaleX == 1)
            {
                // With no growth and the scale back at 1, the pan offset is cleared.
                vboxtt.X = 0;
                vboxtt.Y = 0;
            }
            if (e.VerticalChange != 0)
            {
                // The translation is the opposite of the offset from the centered position; e.g.
                // extent 1000, viewport 600 and offset 250 give a centre of 200 and a Y of -50.
                double centerY = (e.ExtentHeight - e.ViewportHeight) / 2;
                vboxtt.Y = -(e.VerticalOffset - centerY);
            }
            if (e.HorizontalChange != 0)
            {
                double centerX = (e.ExtentWidth - e.ViewportWidth) / 2;
                vboxtt.X = -(e.HorizontalOffset - centerX);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            vboxtt.X = 0;
            vboxtt.Y = 0;

            // Resets the zoom to 1 while keeping the sign that holds a flip.
            vboxct.ScaleX = vboxct.ScaleX > 0 ? 1 : -1;
            vboxct.ScaleY =vboxct.ScaleY > 0 ? 1 : -1;

            // The same reset is applied again on the UI thread after 100 ms. StartNew with an
            // async lambda completes its outer task at the first await, so Wait does not hold the
            // UI thread for the delay.
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(100);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    vboxtt.X = 0; vboxtt.Y = 0;
                    vboxct.ScaleX =  vboxct.ScaleX > 0 ? 1 : -1;
                    vboxct.ScaleY = vboxct.ScaleY > 0 ? 1 : -1;
                });
            }).Wait();
        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While this grid is visible, grid_data is made nearly transparent; it becomes fully
            // opaque again when the grid hides.
            if ((bool)e.NewValue)
            {
                grid_data.Opacity = 0.01;
            }
            else
            {
                grid_data.Opacity = 1;
            }
        }

        private void CropControl_CropChanged(object sender, RoutedEventArgs e)
        {
            var cc = sender as Controls.CropControl;
            vm.StartTime = cc.StartTime;
            vm.EndTime = cc.EndTime;
        }

        private void StackPanel_Drop(object sender, DragEventArgs e) => vm.DropUploadCmd.Execute(e);

        private void StackPanel_DragEnter(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ?
  DragDropEffects.Copy : DragDropEffects.None;
        }

        private void ComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            Regex regex = new Regex(@"^\d+$");
            // The input is accepted only if the current text followed by the typed text is all
            // digits.
            e.Handled = !regex.IsMatch(cb.Text + e.Text);
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // Each step adds 0.1 to the scale magnitude and keeps its sign, so a mirrored view
            // stays mirrored.
            vboxct.ScaleX = (Math.Abs(vboxct.ScaleX) + 0.1) * (vboxct.ScaleX > 0 ? 1 : -1);
            vboxct.ScaleY = (Math.Abs(vboxct.ScaleY) + 0.1) * (vboxct.ScaleY > 0 ? 1 : -1);
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            // The magnitude floors at 0.1; e.g. 0.15 minus 0.1 would be 0.05, so 0.1 is used
            // instead.
            vboxct.ScaleX = Math.Max(Math.Abs(vboxct.ScaleX) - 0.1, 0.1) * (vboxct.ScaleX > 0 ? 1 : -1);
            vboxct.ScaleY = Math.Max(Math.Abs(vboxct.ScaleY) - 0.1, 0.1) * (vboxct.ScaleY > 0 ? 1 : -1);

        }

        private void FlipY_Click(object sender, RoutedEventArgs e)
        {
            // A checked toggle gives a negative scale, which mirrors the view top to bottom, and
            // the same state is stored in the view model.
            vboxct.ScaleY = Math.Abs( vboxct.ScaleY )* ((sender as ToggleButton).IsChecked.GetValueOrDefault() ? -1 : 1);
            vm.FlipY = (sender as ToggleButton).IsChecked.GetValueOrDefault();
        }

        private void FlipX_Click(object sender, RoutedEventArgs e)
        {
            vboxct.ScaleX = Math.Abs(vboxct.ScaleX )* ((sender as ToggleButton).IsChecked.GetValueOrDefault() ? -1 : 1);
            vm.FlipX = (sender as ToggleButton).IsChecked.GetValueOrDefault();
        }


    }
}
