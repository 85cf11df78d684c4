/*
 * Starts the ResultViewModel's RunCmd whenever the control raises Loaded, which WPF repeats each
 * time it rejoins the visual tree.
 */
using GifClient.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace GifClient.Views;

/// <summary>
/// ResultView.xaml 的交互逻辑
/// </summary>
public partial class ResultView : UserControl {
    public ResultView() {
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        var vm = DataContext as ResultViewModel;
        vm.RunCmd.Execute();
    }
}
