/*
 * Main window that publishes its DataContext, cast to MainViewModel, as App.AppVm, and opens or
 * closes the PopupConfig popup from two button clicks.
 */
using GifClient.ViewModels;
using MahApps.Metro.Controls;
using System.Windows;

namespace GifClient.Views;

public partial class MainView : MetroWindow {
    public MainView() {
        InitializeComponent();
        App.AppVm = DataContext as MainViewModel;
    }
    private void ButtonSetting_OnClick(object sender, RoutedEventArgs e)
    {
        PopupConfig.IsOpen = false;
    }

    private void ButtonConfig_OnClick(object sender, RoutedEventArgs e)
    {
        PopupConfig.IsOpen = true;
    }
}
