using System.Windows.Controls;

namespace GifClient.Views;

/// <summary>
/// MsgView.xaml 的交互逻辑
/// </summary>
public partial class MsgView : UserControl {
    /// <summary>
    /// Only loads XAML; the DataContext is inherited from the parent element.
    /// </summary>
    public MsgView() {
        InitializeComponent();
    }
}
