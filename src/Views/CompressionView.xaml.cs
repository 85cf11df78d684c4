/*
 * Code-behind that only loads the compression view's XAML.
 */
using System.Windows.Controls;

namespace GifClient.Views;

/// <summary>
/// CompressionView.xaml 的交互逻辑
/// </summary>
public partial class CompressionView : UserControl {
    public CompressionView() {
        InitializeComponent();
    }
}
