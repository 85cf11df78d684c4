using System.Windows;

namespace GifClient.Views;

/// <summary>
/// Interaction logic for VipView.xaml
/// </summary>
public partial class VipView : System.Windows.Controls.UserControl
{
    public VipView()
    {
        // Loads VipView.xaml markup; any code touching its named elements must follow this.
        InitializeComponent();
    }
}
