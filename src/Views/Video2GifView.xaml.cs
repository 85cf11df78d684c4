/*
 * Code-behind that forwards drag-and-drop, size changes and screen DPI to its view model and keeps
 * a zoomable preview centred. The scroll handler and the reset button both act on the same
 * translate (vboxtt) and scale (vboxct) transforms.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GifClient.Views;

/// <summary>
/// Interaction logic for Video2GifView.xaml
/// </summary>
public partial class Video2GifView : UserControl
{
    private readonly ViewModels.Video2GifViewModel vm;
    public Video2GifView()
    {
        InitializeComponent();
        // vm is read only once here, so the DataContext must already be a Video2GifViewModel when
        // InitializeComponent returns, or every handler dereferences null.
        vm = DataContext as ViewModels.Video2GifViewModel;
    }

    private void Grid_Drop(object sender, DragEventArgs e) => vm.DropUploadCmd.Execute(e);

    private void Grid_DragEnter(object sender, DragEventArgs e) => vm.DragEnterCmd.Execute(e);

    private void Video2GifView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        vm.SetCWH(this.mgrid.ActualWidth, this.mgrid.ActualHeight);
    }


    /// <summary>
    /// When the extent grows, the view re-centres by scrolling to half the overflow: extent 1200
    /// and viewport 800 scroll to 200. Later scrolling moves vboxtt opposite to its distance from
    /// that centre, so an offset of 250 sets Y to -50.
    /// </summary>
    private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (e.ExtentWidthChange > 0d || e.ExtentHeightChange > 0d)
        {
            if (e.ExtentHeight > e.ViewportHeight)
                ssc.ScrollToVerticalOffset((e.ExtentHeight - e.ViewportHeight) / 2);

            if (e.ExtentWidth > e.ViewportWidth)
                ssc.ScrollToHorizontalOffset((e.ExtentWidth - e.ViewportWidth) / 2);
        }
        else//居中缩放
        {
            if (vboxct.ScaleX == 1)//缩放为1时，重置归0
            {
                vboxtt.X = 0;
                vboxtt.Y = 0;
            }
        }

        if (e.VerticalChange != 0)
        {
            //竖直滚动
            var sy = (e.ExtentHeight - e.ViewportHeight) / 2;
            var NY = e.VerticalOffset - sy;
            vboxtt.Y = -NY;
        }

        if (e.HorizontalChange != 0)
        {
            //水平滚动
            var sx = (e.ExtentWidth - e.ViewportWidth) / 2;
            var NX = e.HorizontalOffset - sx;
            vboxtt.X = -NX;
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        vboxtt.X = 0;
        vboxtt.Y = 0;
        vboxct.ScaleX = 1;
        vboxct.ScaleY = 1;
        // Wait returns once the async lambda reaches its first await, so the second reset runs 100
        // ms later through the dispatcher.
        Task.Factory.StartNew(async () =>
        {
            await Task.Delay(100);
            Application.Current.Dispatcher.Invoke(() =>
            {
                vboxtt.X = 0;
                vboxtt.Y = 0;
                vboxct.ScaleX = 1;
                vboxct.ScaleY = 1;
            });
        }).Wait();
    }

    private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (((bool)e.NewValue)) // visible
        {
            grid_data.Opacity = 0.01;
        }
        else
        {
            grid_data.Opacity = 1;
        }
    }

    private void Video2GifView_Loaded(object sender, RoutedEventArgs e)
    {
        (vm.DpiX, vm.DpiY) = GetDpiFromVisual(this);
    }

    /// <summary>
    /// Device DPI is 96 times the window's device scale, so 150% scaling gives 144. The value falls
    /// back to 96 when the visual has no presentation source.
    /// </summary>
    public static (double dpiX, double dpiY) GetDpiFromVisual(Visual visual)
    {
        var source = PresentationSource.FromVisual(visual);

        double dpiX = 96, dpiY = 96;

        if (source?.CompositionTarget != null)
        {
            dpiX = 96 * source.CompositionTarget.TransformToDevice.M11;
            dpiY = 96 * source.CompositionTarget.TransformToDevice.M22;
        }

        return (dpiX, dpiY);
    }

}
