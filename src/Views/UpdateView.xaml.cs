using System.Windows;
using System.Windows.Controls;

namespace GifClient.Views;

/// <summary>
/// Interaction logic for UpdateView.xaml
/// </summary>
public partial class UpdateView : UserControl
{
    public UpdateView()
    {
        // Builds the content declared in UpdateView.xaml; named elements stay null until then.
        InitializeComponent();
    }
}
