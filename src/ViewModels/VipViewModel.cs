/*
 * Drives the VIP purchase dialog. BuyCmd needs an access token, opens the purchase page in the
 * browser and sets Paying. PaidCmd reads the user info again and then either ends the dialog with
 * true or sets NotPaid. Any change of DialogResult to a non-null value calls CloseAction, so the
 * view must set CloseAction before a result is given. The commands and that subscription belong to
 * Disposables.
 */
using GifClient.Util;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Reactive.Bindings.Notifiers;
using System.Diagnostics;

namespace GifClient.ViewModels
{
    public class VipViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the view. While it is unset, a non-null DialogResult closes nothing.
        /// </summary>
        public Action CloseAction { get; set; }

        //true: 已开通 VIP（用户信息已重新读取）
        public bool? DialogResult
        {
            get => dialogResult;
            set => SetProperty(ref dialogResult, value);
        }

        //购买页面已在浏览器打开，等待付款
        public bool Paying
        {
            get => paying;
            set => SetProperty(ref paying, value);
        }

        //读回的订阅仍未付费
        public bool NotPaid
        {
            get => notPaid;
            set => SetProperty(ref notPaid, value);
        }

        public ReactiveCommand CloseCmd { get; }

        public AsyncReactiveCommand BuyCmd { get; }

        public AsyncReactiveCommand PaidCmd { get; }

        public VipViewModel()
        {
            //监听窗口是否需要关闭
            this.ObserveProperty(o => o.DialogResult, true).Subscribe(x =>
            {
                // With true, ObserveProperty pushes the current value, null, when it subscribes,
                // so construction never closes the window. Later, only real changes arrive,
                // because SetProperty ignores an equal value: setting false twice calls
                // CloseAction once.
                if (x != null)
                {
                    CloseAction?.Invoke();
                }
            }).AddTo(Disposables);
            CloseCmd = new ReactiveCommand().WithSubscribe(() => { DialogResult = false; }).AddTo(Disposables);
            // AsyncReactiveCommand cannot execute while its own task runs, so a second click
            // during BuyAsync or PaidAsync starts nothing.
            BuyCmd = new AsyncReactiveCommand().WithSubscribe(BuyAsync).AddTo(Disposables);
            PaidCmd = new AsyncReactiveCommand().WithSubscribe(PaidAsync).AddTo(Disposables);
        }

        private async Task BuyAsync()
        {
            var token = await UserConfig.Instance.GetAccessToken();
            if (string.IsNullOrEmpty(token))
            {
                //未登录：关闭本窗口，登录后再回到购买
                DialogResult = false;
                // DialogResult is set before this await, so CloseAction has already closed this
                // dialog when the login opens.
                await App.AppVm.OpenLoginAsync(true);
                return;
            }

            var url = $"{UrlHelp.BaseUrl.Replace("://api.", "://accounts.")}/purchase/{UrlHelp.Application}?token={token}";
            try
            {
                // UseShellExecute lets the shell open the URL in the default browser. Without it,
                // Process.Start would try to run the URL as a program.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                // Reached only if the browser started. A "not paid" notice from an earlier check
                // is cleared for the new attempt.
                NotPaid = false;
                Paying = true;
            }
            catch (Exception ex)
            {
                LogUtil.Error(ex, "无法打开购买页面");
            }
        }

        //付款后读回订阅
        private async Task PaidAsync()
        {
            var token = await UserConfig.Instance.GetAccessToken();
            // The bool result is not checked. The outcome is judged only by IsVip below.
            await UrlHelp.GetUserInfonAsync(token);
            // Published before the IsVip check, so listeners reload the user whether or not the
            // payment went through.
            MessageBroker.Default.Publish("ReloadUserInfo");
            if (UserConfig.Instance.IsVip)
            {
                DialogResult = true;
            }
            else
            {
                NotPaid = true;
            }
        }

        private bool? dialogResult;
        private bool paying;
        private bool notPaid;
    }
}
