/*
 * Drives a view with a horizontally scrolling list paged by two buttons, and a zoomable area
 * inside the scroll viewer ssc whose scale is held in vboxct and whose offset is held in vboxtt.
 * Zoom buttons change vboxct, the ssc scroll handler recenters or shifts vboxtt in response, and
 * the reset button clears both. Drops and resizes go to the view model, and dragging a layer
 * selects it alone and moves it.
 */
using GifClient.Controls;
using GifClient.Model;
using GifClient.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GifClient.Views;

/// <summary>
/// GenerateView.xaml 的交互逻辑
/// </summary>
public partial class GenerateView : UserControl {
    /// <summary>
    /// Taken from whatever DataContext InitializeComponent leaves; every handler using vm assumes
    /// it is a non-null GenerateViewModel.
    /// </summary>
    private readonly GenerateViewModel vm;
    public GenerateView() {
        InitializeComponent();
        vm = DataContext as GenerateViewModel;
    }

    private void GenerateView_SizeChanged(object sender, SizeChangedEventArgs e) {
        // Sends mgrid's measured size rather than e.NewSize.
        vm.SetCWH(mgrid.ActualWidth, mgrid.ActualHeight);
    }

    private void btnLeft_Click(object sender, RoutedEventArgs e) {
        // Assumes the list's first visual child is a Decorator wrapping its ScrollViewer; any
        // other template makes these casts throw. Each click moves 65 units.
        var scrollViewer = (ScrollViewer)((Decorator)VisualTreeHelper.GetChild(list, 0)).Child;
        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 65);
    }

    private void btnRight_Click(object sender, RoutedEventArgs e) {
        var scrollViewer = (ScrollViewer)((Decorator)VisualTreeHelper.GetChild(list, 0)).Child;
        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 65);
    }

    private void list_ScrollChanged(object sender, ScrollChangedEventArgs e) {
        var scrollViewer = (ScrollViewer)((Decorator)VisualTreeHelper.GetChild(list, 0)).Child;
        // Left is disabled only at offset 0; right is disabled when the viewport's right edge
        // meets the extent, e.g. offset 300 plus viewport 500 equals extent 800.
        if (scrollViewer.HorizontalOffset == 0) {
            btnLeft.IsEnabled = false;
        }
        else {
            btnLeft.IsEnabled = true;
        }
        var atEnd = false;
        var hov=scrollViewer.HorizontalOffset;
        var vw=scrollViewer.ViewportWidth;
        var ew=scrollViewer.ExtentWidth;
        if (hov + vw == ew) {
            atEnd=true;
        }
        else {
            atEnd=false;
        }
        if (scrollViewer.VerticalScrollBarVisibility == ScrollBarVisibility.Disabled) {
            atEnd=true;
        }
        if (atEnd) {
            btnRight.IsEnabled = false;
        }
        else {
            btnRight.IsEnabled = true;
        }
    }
    private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
        // A growing extent, as after zooming in, scrolls ssc to the middle, e.g. extent 1000 and
        // viewport 600 give offset 200; otherwise the translation is cleared at scale 1.
        if (e.ExtentWidthChange > 0 || e.ExtentHeightChange > 0) {
            if (e.ExtentHeight > e.ViewportHeight) {
                ssc.ScrollToVerticalOffset((e.ExtentHeight - e.ViewportHeight) / 2);
            }
            if (e.ExtentWidth > e.ViewportWidth) {
                ssc.ScrollToHorizontalOffset((e.ExtentWidth - e.ViewportWidth) / 2);
            }
        }
        else {
            if (vboxct.ScaleX == 1) {
                vboxtt.X = 0;
                vboxtt.Y = 0;
            }
        }

        // Scrolling away from that middle is mirrored into vboxtt as the negated distance, e.g.
        // vertical offset 250 with middle 200 sets Y to -50.
        if (e.VerticalChange != 0) {
            var currOff = (e.ExtentHeight - e.ViewportHeight) / 2;
            vboxtt.Y = -(e.VerticalOffset - currOff);
        }
        if (e.HorizontalChange != 0) {
            var currOff = (e.ExtentWidth - e.ViewportWidth) / 2;
            vboxtt.X = -(e.HorizontalOffset - currOff);
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e) {
        // The reset is repeated 100 ms later on the UI thread, so values written by
        // ScrollViewer_ScrollChanged while the layout reacts to the first reset are cleared again.
        vboxtt.X = 0;
        vboxtt.Y = 0;
        vboxct.ScaleX = 1;
        vboxct.ScaleY = 1;
        Task.Factory.StartNew(async () => {
            await Task.Delay(100);
            Application.Current.Dispatcher.Invoke(() => {
                vboxtt.X = 0;
                vboxtt.Y = 0;
                vboxct.ScaleX = 1;
                vboxct.ScaleY = 1;
            });
        }).Wait();
    }

    private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        // Visible makes grid_data nearly transparent, not hidden; hidden restores full opacity.
        if ((bool)e.NewValue) {
            grid_data.Opacity = 0.01;
        }
        else {
            grid_data.Opacity = 1;
        }
    }

    private void btnZoomOut_Click(object sender, RoutedEventArgs e) {
        // Steps by 0.1 with a floor of 0.1, e.g. 0.15 becomes 0.05 and is raised to 0.1; ScaleX is
        // written to both axes, so zoom stays uniform.
        var rate = vboxct.ScaleX;
        rate -= 0.1;
        if(rate< 0.1) { 
           rate = 0.1;
        }
        vboxct.ScaleX = rate;
        vboxct.ScaleY = rate;
    }

    private void btnZoomIn_Click(object sender, RoutedEventArgs e) {
        var rate = vboxct.ScaleX;
        rate += 0.1;
        if (rate < 0.1) {
            rate = 0.1;
        }
        vboxct.ScaleX = rate;
        vboxct.ScaleY = rate;
    }

    private void Grid_Drop(object sender, DragEventArgs e) => vm.DropUploadCmd.Execute(e);

    private void Grid_DragEnter(object sender, DragEventArgs e) => vm.DragEnterCmd.Execute(e);

    //点中图层：只选中它
    private void Layer_DragStarted(object sender, DragStartedEventArgs e) {
        // Deselects every other layer in vm.Gm.Layers before this one becomes SelectedLayer.
        var layer = (GLayer)((FrameworkElement)sender).DataContext;
        foreach (var item in vm.Gm.Layers) {
            item.IsSelected = item == layer;
        }
        vm.SelectedLayer.Value = layer;
        vm.SelectedLayer.ForceNotify();
    }

    //拖动图层（画布单位）
    private void Layer_DragDelta(object sender, DragDeltaEventArgs e) {
        var layer = (GLayer)((FrameworkElement)sender).DataContext;
        // Deltas are added as reported, e.g. X 40 with HorizontalChange 5 becomes 45.
        layer.X += e.HorizontalChange;
        layer.Y += e.VerticalChange;
    }
}
