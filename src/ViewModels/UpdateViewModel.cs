/*
 * Backs an update prompt whose NewVer, NewVersion and Url values are filled in by its owner.
 * NowUpdateCmd passes Url to the shell, so a web address opens in the default handler, and
 * CloseCmd records a false result.
 */
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using System;
using System.Diagnostics;

namespace GifClient.ViewModels;

public class UpdateViewModel : ViewModelBase
{
    #region NewVer変更通知プロパティ
    private bool newVer;

    public bool NewVer
    {
        get => newVer;
        set => SetProperty(ref newVer, value);
    }
    #endregion

    #region DialogResult変更通知プロパティ
    private bool? dialogResult;

    public bool? DialogResult
    {
        get => dialogResult;
        set => SetProperty(ref dialogResult, value);
    }
    #endregion

    #region NewVersion変更通知プロパティ
    private string newVersion;

    public string NewVersion
    {
        get => newVersion;
        set => SetProperty(ref newVersion, value);
    }
    #endregion

    #region Url変更通知プロパティ
    private string url;

    public string Url
    {
        get => url;
        set => SetProperty(ref url, value);
    }
    #endregion

    public Action CloseAction { get; set; }
    private ReactiveCommand nowUpdateCmd;
    public ReactiveCommand NowUpdateCmd =>
        nowUpdateCmd ??= new ReactiveCommand()
            .WithSubscribe(() =>
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            })
            .AddTo(Disposables);
    private ReactiveCommand closeCmd;
    public ReactiveCommand CloseCmd =>
        closeCmd ??= new ReactiveCommand()
            .WithSubscribe(() =>
            {
                // Nothing here watches DialogResult, so the command closes the window itself. The
                // null-conditional call lets it run even before CloseAction is set.
                DialogResult = false;
                CloseAction?.Invoke();
            })
            .AddTo(Disposables);
}
