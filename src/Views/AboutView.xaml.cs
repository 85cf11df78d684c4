/*
 * Code-behind that only loads the about view's XAML.
 */
using System.Windows.Controls;

namespace GifClient.Views;

/// <summary>
/// AboutView.xaml 的交互逻辑
/// </summary>
public partial class AboutView : UserControl {
    public AboutView() {
        InitializeComponent();
    }
}
