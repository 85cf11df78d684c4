/*
 * Backs the dialog that runs the GIF export and reports its result. RunCmd runs the caller's
 * RunAction on a worker task and, after it returns, swaps the loading view for the finished view.
 * The close, new-project and open-folder commands only set DialogResult. The DialogResult
 * subscription is what cancels the token and calls CloseAction, and the caller reads DialogResult
 * after the dialog unloads.
 */
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media.Animation;

namespace GifClient.ViewModels
{
    public class ResultViewModel: ViewModelBase
    {
        public Action CloseAction { get; set; }
        /// <summary>
        /// Its token is handed to the export task; cancelling it only stops a task that has not
        /// started yet, not a RunAction already running.
        /// </summary>
        private readonly CancellationTokenSource tokenSource;
        private bool? dialogResult = null;
        public bool? DialogResult
        {
            get { return dialogResult; }
            set { SetProperty(ref dialogResult, value); }
        }
        
        private Visibility loadingUI = Visibility.Visible;
        public Visibility LoadingUI
        {
            get { return loadingUI; }
            set { SetProperty(ref loadingUI, value); }
        }
        private Visibility okUI = Visibility.Hidden;
        public Visibility OkUI
        {
            get { return okUI; }
            set { SetProperty(ref okUI, value); }
        }
        public Action RunAction { get; set; }
        public string FileName { get; set; }
        public string Outdir { get; set; }
        public ResultViewModel()
        {
            tokenSource = new CancellationTokenSource();
            // The initial null value is pushed too, but it is ignored. Any later true or false
            // cancels the token and hides the dialog, so CloseAction must be set before a result
            // is chosen.
            this.ObserveProperty(o => o.DialogResult, true)
                .Subscribe(x => {
                    if (x != null)
                    {
                        tokenSource.Cancel();
                        CloseAction.Invoke();
                    }
                })
                .AddTo(Disposables);
        }
        private AsyncReactiveCommand runCmd;
        public AsyncReactiveCommand RunCmd
        {
            get
            {
                return runCmd ??= new AsyncReactiveCommand()
                    .WithSubscribe(RunAsync)
                    .AddTo(Disposables);
            }
        }
        private async Task RunAsync()
        {
            await Task.Factory.StartNew(() =>
            {
                RunAction.Invoke();
            },tokenSource.Token);
            // Reached only after RunAction returns; if it throws, the await rethrows and the
            // loading view stays.
            LoadingUI = Visibility.Hidden;
            OkUI = Visibility.Visible;

        }
        private ReactiveCommand closeCmd;
        public ReactiveCommand CloseCmd
        {
            get
            {
                return closeCmd ??= new ReactiveCommand()
                    .WithSubscribe(() => DialogResult = false)
                    .AddTo(Disposables);
            }
        }
        /// <summary>
        /// Sets DialogResult to true, which the caller treats as "start over".
        /// </summary>
        private ReactiveCommand newDoCmd;
        public ReactiveCommand NewDoCmd
        {
            get
            {
                return newDoCmd ??= new ReactiveCommand()
                    .WithSubscribe(() => DialogResult = true)
                    .AddTo(Disposables);
            }
        }
        private ReactiveCommand openFolderCmd;
        public ReactiveCommand OpenFolderCmd
        {
            get
            {
                return openFolderCmd ??= new ReactiveCommand()
                    .WithSubscribe(() =>
                    {
                        try
                        {
                            // Explorer's /select switch opens the output folder with the file
                            // highlighted. The file is skipped when missing, any failure is
                            // swallowed, and the dialog closes with false either way.
                            string filePath = Path.Combine(Outdir, FileName);
                            if (File.Exists(filePath))
                                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
                        }
                        catch { }
                        DialogResult = false;
                    })
                    .AddTo(Disposables);
            }
        }

    }
}
