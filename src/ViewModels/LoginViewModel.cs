/*
 * Runs the login dialog: email login or registration through LoginCmd, or a social login that
 * opens the browser and then polls the server. A single tokenSource tracks the current polling
 * attempt, and a new social attempt, an email login or a restart each cancel the one before it.
 * After any successful path the access token is stored in UserConfig and user info is fetched
 * before DialogResult becomes true. Any non-null DialogResult closes the window and stops polling.
 * Width switches between 430 and 540 for the two layouts.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using GifClient.Util;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Diagnostics;
using System.Dynamic;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Serilog;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace GifClient.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        public Action CloseAction { get; set; }
        public bool? DialogResult
        {
            get => dialogResult;
            set => SetProperty(ref dialogResult, value);
        }

        public bool Loading
        {
            get => loading;
            set => SetProperty(ref loading, value);
        }

        public bool IsLogin
        {
            get => isLogin;
            set => SetProperty(ref isLogin, value);
        }

        public bool IsThirdLogin
        {
            get => isThirdLogin;
            set { SetProperty(ref isThirdLogin, value); }
        }

        public bool IsFail
        {
            get => isFail;
            set => SetProperty(ref isFail, value);
        }

        private CancellationTokenSource tokenSource;

        /// <summary>
        /// These are the provider names placed as the last path segment of the social login URL.
        /// </summary>
        static class LoginType
        {
            public static string Google = "google";
            public static string Facebook = "facebook";
            public static string Twitter = "twitter";
        }

        public LoginViewModel()
        {
            //监听窗口是否需要关闭
            this.ObserveProperty(o => o.DialogResult, true).Subscribe(x =>
            {
                // True (success) and false (CloseCmd) both close the dialog and stop the poll,
                // while the initial null is ignored.
                if (x != null)
                {
                    CloseAction?.Invoke();
                    tokenSource?.Cancel();
                }
            }).AddTo(Disposables);
            // The initial validation error is ignored, so an empty field shows no error before the
            // user types.
            Email = new ReactiveProperty<string>(mode: ReactivePropertyMode.IgnoreInitialValidationError);
            CloseCmd = new ReactiveCommand().WithSubscribe(() => { DialogResult = false; }).AddTo(Disposables);
            // An AsyncReactiveCommand cannot run again while its previous task is still running,
            // which blocks double submits.
            LoginCmd = new AsyncReactiveCommand<object>().WithSubscribe((o) => LoginExecuteAsync(o)).AddTo(Disposables);

            GoogleLogin = new ReactiveCommand().WithSubscribe(() =>
            {
                SocialLogin(LoginType.Google);
            }).AddTo(Disposables);
            TwitterLogin = new ReactiveCommand().WithSubscribe(() =>
            {
                SocialLogin(LoginType.Twitter);
            }).AddTo(Disposables);
            FacebookLogin = new ReactiveCommand().WithSubscribe(() =>
            {
                SocialLogin(LoginType.Facebook);
            }).AddTo(Disposables);

            ShowLoginCmd = new ReactiveCommand().WithSubscribe(() =>
            {
                IsLogin = true;
            }).AddTo(Disposables);
            ShowRegisterCmd = new ReactiveCommand().WithSubscribe(() =>
            {
                IsLogin = false;
            }).AddTo(Disposables);

            OpenUrlCmd = new ReactiveCommand<string>().WithSubscribe((s) =>
            {
                OpenUrl(s);
            }).AddTo(Disposables);

            RestartCmd = new ReactiveCommand().WithSubscribe(() =>
            {
                Restart();
            }).AddTo(Disposables);

            // Any edit to the email clears the last server error, and switching between login and
            // register clears it too.
            Email.Subscribe((o) =>
            {
                ErrorTip = "";
            }).AddTo(Disposables);
            this.ObserveProperty(o => o.IsLogin, true).Subscribe((x) =>
            {
                ErrorTip = "";
            }).AddTo(Disposables);

        }



        public ReactiveCommand CloseCmd { get; }

        public ReactiveCommand GoogleLogin { get; }

        public ReactiveCommand TwitterLogin { get; }

        public ReactiveCommand FacebookLogin { get; }

        public ReactiveProperty<string> Email { get; }

        public AsyncReactiveCommand<object> LoginCmd { get; }

        public ReactiveCommand ShowLoginCmd { get; }
        public ReactiveCommand ShowRegisterCmd { get; }

        public ReactiveCommand<string> OpenUrlCmd { get; }

        public ReactiveCommand RestartCmd { get; }

        public string ErrorTip
        {
            get => errorTip;
            set => SetProperty(ref errorTip, value);
        }

        public int Width
        {
            get => width;
            set => SetProperty(ref width, value);
        }



        private void Check(string socialkey)
        {
            // The source cancels itself after 60000 ms, which ends polling. The local `source`
            // stays bound to this attempt even after tokenSource is replaced by a later one.
            var source = tokenSource = new CancellationTokenSource(60000);

            // The callback also runs on a manual Cancel, and the condition inside it decides
            // whether that counts as a timeout.
            tokenSource.Token.Register(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //只有超时才算失败：重新开始、邮箱登录或新的第三方登录取消的不算
                    if (!DialogResult.HasValue && IsThirdLogin && source == tokenSource)
                    {
                        IsFail = true;
                    }
                });
            }, true);
            // The polling loop runs in the background, so Check returns at once. The token passed
            // here only stops a start that has already been cancelled.
            Task.Factory.StartNew(async () =>
            {
                // The loop checks this attempt's own source, so it stops when this attempt is
                // cancelled or times out.
                while (!source.IsCancellationRequested)
                {
                    // The server answers successfully only once the browser sign-in for this
                    // social key has finished.
                    var result = await UrlHelp.PostJsonAsync($"{UrlHelp.BaseUrl}/api/v1/auth/social-key-login", new() { { "social_key", socialkey } });

                    //{"status":200,"errors":[],"data":{"access_token":"XX","token_type":"bearer","expires_in":604800}}
                    if (result == null)
                    {
                        // With no response, the loop waits 4 s and polls again.
                        await Task.Delay(4000);
                        continue;
                    }

                    try
                    {
                        var obj = JsonSerializer.Deserialize<JsonElement>(result);

                        // Any status other than 200 is treated as not ready yet and retried after
                        // 4 s.
                        if (!(obj.TryGetProperty("status", out var status) && status.GetInt32() == 200)) { await Task.Delay(4000); continue; }

                        var d = obj.GetProperty("data");
                        var accessToken = d.GetProperty("access_token").GetString();
                        var expiresIn = d.GetProperty("expires_in").GetInt32();

                        UserConfig.Instance.AccessToken = accessToken;
                        // expires_in is in seconds and is turned into an absolute UTC time, so
                        // 604800 means one week from now.
                        UserConfig.Instance.ExpiresIn = DateTime.UtcNow.AddSeconds(expiresIn);

                        UserConfig.Save();

                        // If user info fails, the saved token stays in place and the whole request
                        // is retried.
                        if (!await UrlHelp.GetUserInfonAsync(accessToken)) { await Task.Delay(4000); continue; }

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DialogResult = true;
                        });
                        // Cancelling its own source ends the loop and fires the callback, which
                        // sees DialogResult set and so does not flag a failure.
                        source.Cancel();
                        break;
                    }
                    catch
                    {
                        // Parse errors and missing properties are retried after 2 s.
                        await Task.Delay(2000);
                    }
                }
            }, source.Token);
        }

        private async Task LoginExecuteAsync(object obj)
        {
            //登录中
            IsThirdLogin = false;
            try
            {
                // This stops any social poll, whose callback then sees IsThirdLogin false and does
                // not set IsFail.
                if (tokenSource != null && !tokenSource.IsCancellationRequested)
                {
                    tokenSource?.Cancel();
                }
            }
            catch { }
            Loading = true;
            // The password comes from the PasswordBox passed as the command parameter, and it is
            // null for any other parameter.
            var password = (obj as PasswordBox)?.Password;

            Dictionary<string, string> data = new() { { "email", Email.Value }, { "password", password } };
            Dictionary<string, string>? header = null;

            string url;

            if (IsLogin)
            {
                // Only login sends the headers from UrlHelp.GetHeaders, and registration sends
                // none.
                header = UrlHelp.GetHeaders();

                url = $"{UrlHelp.BaseUrl}/api/v1/auth/login";
            }
            else
            {
                url = $"{UrlHelp.BaseUrl}/api/v1/auth/register";
            }

            var result = await UrlHelp.PostJsonAsync(url, data, header);

            //{"status":200,"errors":[],"data":{"access_token":"XX","token_type":"bearer","expires_in":604800}}

            if (result == null)
            {
                // With no response, the spinner stops and no error tip is shown.
                Loading = false;
                return;
            }

            try
            {
                var json = JsonSerializer.Deserialize<JsonElement>(result);

                // Only the first error's detail is shown, so a response with errors
                // [{"detail":"x"}] sets the tip to x.
                if (json.TryGetProperty("errors", out var err) && err.GetArrayLength() > 0)
                {
                    ErrorTip = err[0].GetProperty("detail").ToString();
                    Loading = false;
                    return;
                }


                var d = json.GetProperty("data");
                var accessToken = d.GetProperty("access_token").GetString();
                var expiresIn = d.GetProperty("expires_in").GetInt32();

                UserConfig.Instance.AccessToken = accessToken;
                UserConfig.Instance.ExpiresIn = DateTime.UtcNow.AddSeconds(expiresIn);

                // The dialog closes only if user info succeeds; otherwise it stays open with no
                // tip.
                if (await UrlHelp.GetUserInfonAsync(accessToken))
                {
                    DialogResult = true;
                }

                Loading = false;
            }
            catch (Exception err)
            {
                // Exceptions are logged, and Loading is reset after the catch on every path.
                LogUtil.Error(err, "登录错误");
            }
            Loading = false;
        }

        void SocialLogin(string loginType)
        {
            IsFail = false;
            IsThirdLogin = true;
            // The wider layout is used for the third-party waiting view, and Restart sets it back
            // to 430.
            Width = 540;
            try
            {
                if (tokenSource != null && !tokenSource.IsCancellationRequested)
                {
                    tokenSource?.Cancel();
                }
            }
            catch { }
            // A GUID without hyphens gives 32 hex characters that identify this attempt to the
            // server.
            var socialkey = Guid.NewGuid().ToString().Replace("-", "");

            var url = $"{UrlHelp.BaseUrl.Replace("://api.", "://accounts.")}/auth/social/login/{loginType}?social_key={socialkey}&channel={UrlHelp.Application}";

            try
            {
                // Polling starts only if the browser launched; if the launch throws, IsFail is set
                // instead.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                Check(socialkey);
            }
            catch (Exception ex)
            {
                LogUtil.Error(ex, "无法打开链接");
                IsFail = true;
            }
        }

        static void OpenUrl(string url)
        {
            try
            {
                // On .NET Core, UseShellExecute defaults to false, so a plain URL start can throw
                // and fall through to the OS-specific launchers below.
                Process.Start(url);
            }
            catch
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // cmd treats `&` as a command separator, so it is escaped as `^&` to keep the
                    // query string whole.
                    url = url.Replace("&", "^&");
                    Process.Start(new ProcessStartInfo("cmd", $"/c start {url}") { CreateNoWindow = true });
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Process.Start("xdg-open", url);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    Process.Start("open", url);
                }
                else
                {
                    // On any other OS the original exception is rethrown.
                    throw;
                }
            }

        }

        /// <summary>
        /// Restart returns the dialog to its initial state, matching the field initializers.
        /// Because IsThirdLogin is cleared first, the cancelled poll's callback does not mark a
        /// failure.
        /// </summary>
        void Restart()
        {
            Width = 430;
            IsLogin = true;
            Loading = false;
            IsThirdLogin = false;
            ErrorTip = string.Empty;
            IsFail = false;
            try
            {
                if (tokenSource != null && !tokenSource.IsCancellationRequested)
                {
                    tokenSource?.Cancel();
                }
            }
            catch { }
        }


        private bool loading;
        private bool isThirdLogin;
        private bool isFail;
        private bool? dialogResult;
        /// <summary>
        /// The dialog starts on the login form, not on registration.
        /// </summary>
        private bool isLogin = true;
        private string errorTip;
        private int width = 430;
    }
}
