/*
 * Only loads the view's XAML markup; no other logic.
 */
using System.Windows.Controls;

namespace GifClient.Views;

/// <summary>
/// LoginView.xaml 的交互逻辑
/// </summary>
public partial class LoginView : UserControl {

    public LoginView() {
        InitializeComponent();
    }
}
