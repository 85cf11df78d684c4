/*
 * Only loads the view's XAML markup; it holds no other logic.
 */
using System.Windows.Controls;

namespace GifClient.Views;

/// <summary>
/// SaveSettingView.xaml 的交互逻辑
/// </summary>
public partial class SaveSettingView : UserControl {
    public SaveSettingView() {
        InitializeComponent();
    }
}
