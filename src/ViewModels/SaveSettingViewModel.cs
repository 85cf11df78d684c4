/*
 * Backs a save dialog that holds an output folder and a file name, both validated as they are
 * typed, plus option lists built from localized strings and their visibility flags. RunCmd is
 * enabled only while neither path field reports an error, and Run re-checks both before setting
 * DialogResult to true. Any non-null DialogResult cancels the token source and calls CloseAction,
 * so the owner must assign CloseAction before either command fires.
 */
using GifClient.Util;

using Microsoft.Win32;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;

namespace GifClient.ViewModels;

public class SaveSettingViewModel : ViewModelBase
{
    private readonly CancellationTokenSource tokenSource;

    public SaveSettingViewModel()
    {
        tokenSource = new CancellationTokenSource();

        // Starts from the saved folder, and IgnoreInitialValidationError hides an error in that
        // stored value until an edit or ForceValidate. Blank text or any invalid path character
        // fails.
        Outdir =
        new ReactiveProperty<string>(Config.Instance.Outdir, ReactivePropertyMode.IgnoreInitialValidationError)
            .SetValidateNotifyError(x => string.IsNullOrWhiteSpace(x) || x.IndexOfAny(Path.GetInvalidPathChars()) >= 0 ? "error" : null)
            .AddTo(Disposables);

        // Starts empty, which would fail, but that error stays hidden until the first edit or
        // ForceValidate. File-name rules are stricter than path rules, so a path separator fails
        // here.
        FileName =
        new ReactiveProperty<string>("", ReactivePropertyMode.IgnoreInitialValidationError)
            .SetValidateNotifyError(x => string.IsNullOrWhiteSpace(x) || x.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ? "error" : null)
            .AddTo(Disposables);

        // Both error streams are inverted and combined, so the command can execute only while the
        // latest state of each field is error-free.
        RunCmd =
            new[] { Outdir.ObserveHasErrors.Inverse(), FileName.ObserveHasErrors.Inverse() }
.CombineLatestValuesAreAllTrue()
.ToReactiveCommand()
.WithSubscribe(Run)
                .AddTo(Disposables);

        // Passing true delivers the current null value at once, and the null check ignores it, so
        // only a real true or false result closes the dialog.
        this.ObserveProperty(x => x.DialogResult, true)
.Subscribe(x =>
{
    if (x != null)
    {
        tokenSource.Cancel();
        CloseAction.Invoke();
    }
})
.AddTo(Disposables);

    }
    #region DialogResult変更通知プロパティ
    private bool? dialogResult;

    public bool? DialogResult
    {
        get => dialogResult;
        set => SetProperty(ref dialogResult, value);
    }
    #endregion
    public ReactiveProperty<string> FileName { get; }
    public ReactiveProperty<string> Outdir { get; }
    #region Chicun変更通知プロパティ
    private int chicun;

    public int Chicun
    {
        get => chicun;
        set => SetProperty(ref chicun, value);
    }
    #endregion

    /// <summary>
    /// Built once when the view model is created, from the current language's strings. An entry
    /// that is not a string becomes null through the as cast.
    /// </summary>
    public List<string> Chicuns { get; } =
    [LanguageManager.CurrentLanguage[@"ExportSizeItem1"] as string,
LanguageManager.CurrentLanguage[@"ExportSizeItem2"] as string,
LanguageManager.CurrentLanguage[@"ExportSizeItem3"] as string,
LanguageManager.CurrentLanguage[@"ExportSizeItem4"] as string,
LanguageManager.CurrentLanguage[@"ExportSizeItem5"] as string,
LanguageManager.CurrentLanguage[@"ExportSizeItem6"] as string];

    #region ChicunShow変更通知プロパティ
    private Visibility chicunShow = Visibility.Collapsed;

    public Visibility ChicunShow
    {
        get => chicunShow;
        set => SetProperty(ref chicunShow, value);
    }
    #endregion

    #region Liucan変更通知プロパティ
    private int liucan = 1;

    public int Liucan
    {
        get => liucan;
        set => SetProperty(ref liucan, value);
    }
    #endregion

    public List<string> Liucans { get; } =
    [LanguageManager.CurrentLanguage[@"ExportFrameRateItem1"] as string,
LanguageManager.CurrentLanguage[@"ExportFrameRateItem2"] as string,
LanguageManager.CurrentLanguage[@"ExportFrameRateItem3"] as string];

    #region LiucanShow変更通知プロパティ
    private Visibility liucanShow = Visibility.Collapsed;

    public Visibility LiucanShow
    {
        get => liucanShow;
        set => SetProperty(ref liucanShow, value);
    }
    #endregion

    #region Huazhi変更通知プロパティ
    private int huazhi;

    public int Huazhi
    {
        get => huazhi;
        set => SetProperty(ref huazhi, value);
    }
    #endregion

    public List<string> Huazhis { get; } =
    [LanguageManager.CurrentLanguage[@"ExportQualityItem1"] as string,
LanguageManager.CurrentLanguage[@"ExportQualityItem2"] as string,
LanguageManager.CurrentLanguage[@"ExportQualityItem3"] as string];

    #region HuazhiShow変更通知プロパティ
    private Visibility huazhiShow = Visibility.Collapsed;

    public Visibility HuazhiShow
    {
        get => huazhiShow;
        set => SetProperty(ref huazhiShow, value);
    }
    #endregion

    public Action CloseAction { get; set; }

    private ReactiveCommand closeCmd;
    /// <summary>
    /// Created on first access. Setting DialogResult to false lets the constructor's subscription
    /// do the closing.
    /// </summary>
    public ReactiveCommand CloseCmd =>
        closeCmd ??= new ReactiveCommand()
            .WithSubscribe(() => DialogResult = false)
            .AddTo(Disposables);
    public ReactiveCommand RunCmd { get; }
    void Run()
    {
        // Needed because the initial errors were suppressed. With an untouched empty FileName the
        // command is still enabled, and only this check stops it.
        Outdir.ForceValidate();
        FileName.ForceValidate();

        if (Outdir.HasErrors || FileName.HasErrors) return;
        DialogResult = true;
    }

    private ReactiveCommand<string> selectPathCmd;
    public ReactiveCommand<string> SelectPathCmd =>
        selectPathCmd ??= new ReactiveCommand<string>()
            .WithSubscribe(x =>
            {
                // A cancelled dialog leaves Outdir and Config unchanged.
                var openFolderDialog = new OpenFolderDialog();
                openFolderDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                if (openFolderDialog.ShowDialog() == true)
                {
                    Outdir.Value = openFolderDialog.FolderName;
                    // Saving here makes the chosen folder the starting Outdir the next time this
                    // view model is built.
                    Config.Instance.Outdir = openFolderDialog.FolderName;
                    Config.Save();
                }
            })
            .AddTo(Disposables);
}
