/*
 * Starts the Prism application. The current language's resources are merged in, and the container
 * gets the shared dialog coordinator and six navigable views. MainView is resolved as the shell,
 * and once initialization ends the static AppVm is told to navigate with "hc".
 */
using GifClient.ViewModels;
using GifClient.Views;
using MahApps.Metro.Controls.Dialogs;
using Prism;
using Prism.Ioc;
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace GifClient
{
    public partial class App : PrismApplication
    {
        public static MainViewModel AppVm { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // This is merged before base.OnStartup because Prism builds the shell inside it, so
            // the views find the language dictionary already present.
            Resources.MergedDictionaries.Add(LanguageManager.CurrentLanguage);
            base.OnStartup(e);
        }

        protected override Window CreateShell()
        {
            return Container.Resolve<MainView>();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(DialogCoordinator.Instance);
            containerRegistry.RegisterForNavigation<GenerateView>();
            containerRegistry.RegisterForNavigation<Video2GifView>();
            containerRegistry.RegisterForNavigation<PuzzleView>();
            containerRegistry.RegisterForNavigation<EditorView>();
            containerRegistry.RegisterForNavigation<CropView>();
            containerRegistry.RegisterForNavigation<CompressionView>();
        }

        protected override void OnInitialized()
        {
            // AppVm must already be set by this point, or the next call throws a
            // NullReferenceException.
            base.OnInitialized();
            //打开第一个工具
            AppVm.NavigateCommand.Execute("hc");
        }
    }
}
