/*
 * Drives a view with a horizontally scrolling list paged by two buttons, a zoomable area inside
 * ssc whose translation is vboxtt and whose scale is vboxct, drag-and-drop forwarded to the view
 * model, and a set of cells. Each time a cell's file changes, IsReady is recomputed from the
 * selected item's Filled. Clicking inside a cell hands that cell to the tools panel.
 */
using GifClient.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GifClient.Views;

/// <summary>
/// PuzzleView.xaml 的交互逻辑
/// </summary>
public partial class PuzzleView : UserControl {
    /// <summary>
    /// Read from the DataContext left by InitializeComponent; the handlers assume it is a non-null
    /// PuzzleViewModel.
    /// </summary>
    private readonly PuzzleViewModel vm;
    public PuzzleView() {
        InitializeComponent();
        vm = DataContext as PuzzleViewModel;
    }
    private void btnLeft_Click(object sender, RoutedEventArgs e) {
        // Assumes the list's first visual child is a Decorator wrapping its ScrollViewer; another
        // template makes the casts throw. Each click moves 65 units.
        var scrollViewer = (ScrollViewer)((Decorator)VisualTreeHelper.GetChild(list, 0)).Child;
        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 65);
    }

    private void btnRight_Click(object sender, RoutedEventArgs e) {
        var scrollViewer = (ScrollViewer)((Decorator)VisualTreeHelper.GetChild(list, 0)).Child;
        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 65);
    }


    private void list_ScrollChanged(object sender, ScrollChangedEventArgs e) {
        var scrollViewer = (ScrollViewer)((Decorator)VisualTreeHelper.GetChild(list, 0)).Child;
        // Left is disabled only at offset 0; right is disabled when offset plus viewport equals
        // the extent, e.g. 300 + 500 = 800.
        if (scrollViewer.HorizontalOffset == 0) {
            btnLeft.IsEnabled = false;
        }
        else {
            btnLeft.IsEnabled = true;
        }
        var atEnd = false;
        var hov = scrollViewer.HorizontalOffset;
        var vw = scrollViewer.ViewportWidth;
        var ew = scrollViewer.ExtentWidth;
        if (hov + vw == ew) {
            atEnd = true;
        }
        else {
            atEnd = false;
        }
        if (scrollViewer.VerticalScrollBarVisibility == ScrollBarVisibility.Disabled) {
            atEnd = true;
        }
        if (atEnd) {
            btnRight.IsEnabled = false;
        }
        else {
            btnRight.IsEnabled = true;
        }

    }
    private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
        // When the content grows, ssc jumps to its middle, e.g. extent 1000 and viewport 600 give
        // offset 200; otherwise the translation is cleared at scale 1.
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

        // Scrolling is mirrored into vboxtt as the negated distance from the middle, e.g.
        // horizontal offset 150 with middle 200 sets X to 50.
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
        // The second reset, 100 ms later on the UI thread, clears values the scroll handler writes
        // while the layout reacts to the first one.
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
        // Visible leaves grid_data at 0.01 opacity rather than hiding it; hidden restores it to 1.
        if ((bool)e.NewValue) {
            grid_data.Opacity = 0.01;
        }
        else {
            grid_data.Opacity = 1;
        }
    }

    private void Grid_Drop(object sender, DragEventArgs e) => vm.DropUploadCmd.Execute(e);

    private void Grid_DragEnter(object sender, DragEventArgs e) => vm.DragEnterCmd.Execute(e);

    //格子的文件变了（打开、拖入、格子自己的添加按钮、换布局）：布局的格子都有图片才能保存
    private void Cell_FileChanged(object sender, System.Windows.Data.DataTransferEventArgs e) => vm.IsReady = vm.SelectedItem.Filled;

    //点中的格子（ColRowControl）交给缩放、角度滑块
    private void Cell_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) => tools.DataContext = (e.OriginalSource as FrameworkElement)?.TemplatedParent as Controls.ColRowControl ?? tools.DataContext;
}
