/*
 * Backs an about screen with two lazily created commands: one runs whatever close callback the
 * view assigns to CloseAction, the other hands a URL string to the shell to open.
 */
using System;
using System.Diagnostics;
using Instances;
using MahApps.Metro.Controls.Dialogs;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace GifClient.ViewModels;

public class AboutViewModel : ViewModelBase
{
    public Action CloseAction { get; set; }
    private ReactiveCommand closeCmd;
    public ReactiveCommand CloseCmd => closeCmd ??= new ReactiveCommand()
        .WithSubscribe(() => CloseAction?.Invoke())
        .AddTo(Disposables);

    private ReactiveCommand<string> openUrlCmd;
    public ReactiveCommand<string> OpenUrlCmd =>
        openUrlCmd ??= new ReactiveCommand<string>().WithSubscribe(s => { OpenUrl(s); }).AddTo(Disposables);

    private void OpenUrl(string url)
    {
        // Blank input is skipped, and any failure to launch the shell handler is swallowed, so the
        // command never throws.
        if (string.IsNullOrWhiteSpace(url)) return;
        try
        {
            using var p = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
