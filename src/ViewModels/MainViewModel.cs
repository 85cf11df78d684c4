/*
 * Drives the main window by keeping a LoginInfo snapshot of the user in step with UserConfig,
 * routing short navigation keys into the "ContentRegion" region, and opening login, VIP, order and
 * settings views inside one shared CustomDialog. Every popup view model gets a CloseAction that
 * hides that same dialog, and setting dialog.Content replaces whatever it held before. Login state
 * is refreshed from three places: the constructor's initial copy, a delayed background CheckVip,
 * and "ReloadUserInfo" or "logout" messages on the default MessageBroker. Commands and the
 * subscription go into Disposables, so disposing the view model detaches them.
 */
using GifClient.Util;
using MahApps.Metro.Controls.Dialogs;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Reactive.Bindings.Notifiers;
using System.Windows;
using System.Windows.Media;

namespace GifClient.ViewModels
{
   public class MainViewModel : ViewModelBase
   {
      private readonly IRegionManager _regionManager;
      /// <summary>
      /// One transparent, zero-margin dialog is reused for every popup: its Content is swapped
      /// before each ShowMetroDialogAsync, and HideMetroDialogAsync(this, dialog) closes whichever
      /// view it currently holds.
      /// </summary>
      private readonly CustomDialog dialog;

      public IDialogCoordinator DialogCoordinator { get; set; }
      public MainViewModel(IRegionManager regionManager, IDialogCoordinator dialogCoordinator)
      {
         dialog = new CustomDialog()
         {
            DialogContentMargin = new GridLength(0),
            Background = Brushes.Transparent,
         };
         // Login must exist before the message subscription and CheckVip run, because both write
         // to it without null checks.
         Login = new();
         _regionManager = regionManager;
         DialogCoordinator = dialogCoordinator;
         // The lambdas call OpenLoginAsync and OpenOrderAsync so that the optional govip argument
         // takes its default of false; OpenVipAsync has no parameters and is passed directly.
         LoginCmd = new AsyncReactiveCommand()
             .WithSubscribe(() => OpenLoginAsync())
             .AddTo(Disposables);
         VipCmd = new AsyncReactiveCommand()
             .WithSubscribe(OpenVipAsync)
             .AddTo(Disposables);
         CheckUpdateCmd = new AsyncReactiveCommand()
            .WithSubscribe(() => CheckUpdate())
            .AddTo(Disposables);
         SettingCmd = new AsyncReactiveCommand<string>()
            .WithSubscribe(s => SettingAsync(s))
            .AddTo(Disposables);
         OpenOrderCmd = new AsyncReactiveCommand()
             .WithSubscribe(() => OpenOrderAsync())
             .AddTo(Disposables);


         // CheckVip runs on a thread-pool task that the constructor does not wait for, so the
         // window can appear before the stored login is verified.
         _ = Task.Run(async () =>
         {
            await CheckVip();
         });
         // "ReloadUserInfo" copies the full profile and marks the user logged in; "logout" clears
         // EndTime and IsLogin but still copies whatever photo and nickname UserConfig holds at
         // that moment. Any other string is ignored.
         MessageBroker.Default.Subscribe<string>(x =>
         {
            if (x == "ReloadUserInfo")
            {
               Login.UserPhoto = UserConfig.Instance.Photo;
               Login.Nickname = UserConfig.Instance.Nickname;
               Login.EndTime = UserConfig.Instance.EndTime;
               Login.IsLogin = true;
            }
            if (x == "logout")
            {
               Login.UserPhoto = UserConfig.Instance.Photo;
               Login.Nickname = UserConfig.Instance.Nickname;
               Login.EndTime = null;
               Login.IsLogin = false;
            }
         }).AddTo(Disposables);

         // Initial snapshot taken straight from stored config; unlike the other refresh paths,
         // IsLogin here comes from UserConfig instead of being forced to true.
         Login.UserPhoto = UserConfig.Instance.Photo;
         Login.Nickname = UserConfig.Instance.Nickname;
         Login.EndTime = UserConfig.Instance.EndTime;
         Login.IsLogin = UserConfig.Instance.IsLogin;
      }
      private ReactiveCommand<string?> navigateCommand;
      public ReactiveCommand<string?> NavigateCommand
      {
         get
         {
            // Created on first read and cached, so every binding shares one command and its
            // subscription is disposed with the view model.
            return navigateCommand ??= new ReactiveCommand<string?>().WithSubscribe(x =>
            {
               Navigate(x);
            }).AddTo(Disposables);
         }
      }
      /// <summary>
      /// Maps each key to a view registered under that name in "ContentRegion". For example, "v2g"
      /// requests "Video2GifView", and NavigationComplete then sets DoType to Video2Gif. An unknown
      /// key or null requests nothing.
      /// </summary>
      private void Navigate(string x)
      {
         if (x == "hc")
         {
            _regionManager.RequestNavigate("ContentRegion", "GenerateView", NavigationComplete);
         }
         else if (x == "v2g")
         {
            _regionManager.RequestNavigate("ContentRegion", "Video2GifView", NavigationComplete);
         }
         else if (x == "pt")
         {
            _regionManager.RequestNavigate("ContentRegion", "PuzzleView", NavigationComplete);
         }
         else if (x == "bj")
         {
            _regionManager.RequestNavigate("ContentRegion", "EditorView", NavigationComplete);
         }
         else if (x == "cj")
         {
            _regionManager.RequestNavigate("ContentRegion", "CropView", NavigationComplete);
         }
         else if (x == "ys")
         {
            _regionManager.RequestNavigate("ContentRegion", "CompressionView", NavigationComplete);
         }
      }
      /// <summary>
      /// Picks DoType from the navigated view's URI string rather than from the key, so the strings
      /// here must match those passed in Navigate. A URI matching none of them leaves DoType
      /// unchanged.
      /// </summary>
      private void NavigationComplete(NavigationResult result)
      {
         if (result.Context.Uri.OriginalString == "GenerateView")
         {
            DoType = DoType.Generate;
         }
         else if (result.Context.Uri.OriginalString == "Video2GifView")
         {
            DoType = DoType.Video2Gif;
         }
         else if (result.Context.Uri.OriginalString == "PuzzleView")
         {
            DoType = DoType.GifPuzzle;
         }
         else if (result.Context.Uri.OriginalString == "EditorView")
         {
            DoType = DoType.GifEditor;
         }
         else if (result.Context.Uri.OriginalString == "CropView")
         {
            DoType = DoType.GifCrop;
         }
         else if (result.Context.Uri.OriginalString == "CompressionView")
         {
            DoType = DoType.GifCompression;
         }
      }

      private DoType doType;
      public DoType DoType
      {
         get => doType;
         set => SetProperty(ref doType, value);
      }

      private LoginInfo logininfo;
      public LoginInfo Login
      {
         get => logininfo;
         set => SetProperty(ref logininfo, value);
      }

      public AsyncReactiveCommand LoginCmd { get; }
      /// <summary>
      /// Does nothing when already logged in. Otherwise it shows LoginView, and its CloseAction
      /// first awaits hiding the shared dialog; on a true DialogResult it copies the profile and,
      /// when govip is set, goes on to the VIP view, whose Content replacement happens only after
      /// the login view is gone.
      /// </summary>
      public async Task OpenLoginAsync(bool govip = false)
      {
         if (!Login.IsLogin)
         {
            var vm = new LoginViewModel();
            vm.CloseAction = async () =>
            {
               await DialogCoordinator.HideMetroDialogAsync(this, dialog);
               if (vm.DialogResult == true)
               {
                  Login.UserPhoto = UserConfig.Instance.Photo;
                  Login.Nickname = UserConfig.Instance.Nickname;
                  Login.EndTime = UserConfig.Instance.EndTime;
                  Login.IsLogin = true;
                  if (govip)
                  {
                     // Dispatcher.Invoke with a Task-returning delegate hands back the Task from
                     // OpenVipAsync, which is then awaited.
                     await Application.Current.Dispatcher.Invoke(OpenVipAsync);
                  }
               }
            };
            dialog.Content = new Views.LoginView() { DataContext = vm };
            await DialogCoordinator.ShowMetroDialogAsync(this, dialog);
         }
      }

      public AsyncReactiveCommand OpenOrderCmd { get; }
      /// <summary>
      /// A logged-out user is sent to login with govip true, so a successful login continues into
      /// OpenVipAsync; from there a VIP who needs no renewal comes back here for the order view.
      /// </summary>
      public async Task OpenOrderAsync()
      {
         if (!Login.IsLogin)
         {
            await OpenLoginAsync(true);
         }
         else
         {
            //加载订单数据
            var vm = new OrderViewModel();
            vm.CloseAction = async () =>
            {
               await DialogCoordinator.HideMetroDialogAsync(this, dialog);
            };
            dialog.Content = new Views.OrderView() { DataContext = vm };
            await DialogCoordinator.ShowMetroDialogAsync(this, dialog);
         }
      }
      public AsyncReactiveCommand VipCmd { get; }
      /// <summary>
      /// A VIP without a renewal flag goes to the order view; anyone else, logged out included,
      /// gets VipView. When VipView closes with any DialogResult other than true, EndTime is
      /// re-read from UserConfig.
      /// </summary>
      public async Task OpenVipAsync()
      {
         if (Login.IsVip && !Login.ShowRenew)
         {
            //加载订单数据
            await OpenOrderAsync();
         }
         else
         {
            var vm = new VipViewModel();
            vm.CloseAction = async () =>
            {
               await DialogCoordinator.HideMetroDialogAsync(this, dialog);
               if (vm.DialogResult != true)
               {
                  Login.EndTime = UserConfig.Instance.EndTime;
               }
            };
            dialog.Content = new Views.VipView() { DataContext = vm };
            await DialogCoordinator.ShowMetroDialogAsync(this, dialog);
         }
      }
      public AsyncReactiveCommand<string?> SettingCmd { get; }
      /// <summary>
      /// The keys are the menu strings bound from the view. Each case builds a view with a view
      /// model whose CloseAction hides the shared dialog, and an unmatched string shows nothing.
      /// Only the first case wraps ShowMetroDialogAsync in try/catch, so an exception there is
      /// discarded while the other two cases let it reach the command.
      /// </summary>
      private async Task SettingAsync(string s)
      {
         switch (s)
         {
            case "历史记录":
               dialog.Content = new Views.HistoryView()
               {
                  DataContext = new HistoryViewModel()
                  {
                     CloseAction = async () =>
                     {
                        await DialogCoordinator.HideMetroDialogAsync(this, dialog);
                     }
                  }
               };
               try
               {
                  await DialogCoordinator.ShowMetroDialogAsync(this, dialog);
               }
               catch { }
               break;
            case "关于我们":
               dialog.Content = new Views.AboutView()
               {
                  DataContext = new AboutViewModel()
                  {
                     CloseAction = async () =>
                     {
                        await DialogCoordinator.HideMetroDialogAsync(this, dialog);
                     }
                  }
               };
               await DialogCoordinator.ShowMetroDialogAsync(this, dialog);
               break;
            case "检查更新":
               dialog.Content = new Views.UpdateView()
               {
                  DataContext = new UpdateViewModel()
                  {
                     CloseAction = async () =>
                     {
                        await DialogCoordinator.HideMetroDialogAsync(this, dialog);
                     }
                  }
               };
               await DialogCoordinator.ShowMetroDialogAsync(this, dialog);
               break;
         }

         
      }

      public AsyncReactiveCommand CheckUpdateCmd { get; }

      private async Task CheckUpdate()
      {
      }
      /// <summary>
      /// Waits 1.5 seconds, then stops if no access token is stored. Otherwise it calls
      /// GetUserInfonAsync with the token, and on true copies UserConfig's profile into Login
      /// through the dispatcher, since this runs on a pool thread and Login is bound to the view.
      /// </summary>
      private async Task CheckVip()
      {
         await Task.Delay(1500);
         var token = await UserConfig.Instance.GetAccessToken();
         if (string.IsNullOrWhiteSpace(token))
         {
            return;
         }
         var ok = await UrlHelp.GetUserInfonAsync(token);
         if (ok)
         {
            Application.Current.Dispatcher.Invoke(() =>
            {
               Login.UserPhoto = UserConfig.Instance.Photo;
               Login.Nickname = UserConfig.Instance.Nickname;
               Login.EndTime = UserConfig.Instance.EndTime;
               Login.IsLogin = true;
            });
         }
      }
   }
}
