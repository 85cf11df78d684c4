/*
 * Gives the view its own new HistoryViewModel, replacing any DataContext set before.
 */
using GifClient.ViewModels;
using System.Windows.Controls;

namespace GifClient.Views;

/// <summary>
/// HistoryView.xaml 的交互逻辑
/// </summary>
public partial class HistoryView : UserControl {
    public HistoryView() {
        InitializeComponent();
        DataContext = new HistoryViewModel();
    }
}
