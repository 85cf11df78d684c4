/*
 * Manages a queue of GIF files and shrinks each one under a chosen size cap by repeatedly running
 * the bundled gifsicle executable with harsher settings. Files enter the Compressions collection
 * through file or folder dialogs, each wrapped in a Compression item whose State, Progress, Done
 * and NewLength drive the UI. CompressionAsync walks the queue on a worker thread in three phases:
 * scaling large images down, raising the lossy level, then cutting colours while scaling further.
 * It stops a file as soon as its output falls under the cap. CMDAsync creates the cancellation
 * source and process instance that ClearCmd later cancels and kills, and the output folder is
 * saved to config whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Reactive.Linq;
using Instances;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Windows;
using System.Text.RegularExpressions;
using GifClient.Util;

namespace GifClient.ViewModels;

public class CompressionViewModel : ViewModelBase
{
    private IDialogCoordinator _dialogCoordinator;

    public IDialogCoordinator DialogCoordinator { get => _dialogCoordinator; set => _dialogCoordinator = value; }

    private string outdir;
    public string Outdir
    {
        get => outdir;
        set => SetProperty(ref outdir, value);
    }
    private bool loading;
    public bool Loading
    {
        get => loading;
        set => SetProperty(ref loading, value);
    }

    /// <summary>
    /// Replaced with a fresh source by every CMDAsync call and set to null at the start of each
    /// run, so a cancel from an earlier run cannot stop a new one.
    /// </summary>
    private CancellationTokenSource tokenSource;

    public CompressionViewModel(IDialogCoordinator dialogCoordinator)
    {
        _dialogCoordinator = dialogCoordinator;
        Compressions = new ObservableCollection<Compression>();
        Outdir = Util.Config.Instance.Outdir;

        // The compress command is enabled only while an output folder is set; a null or empty
        // Outdir disables it.
        var canExecute = this.ObserveProperty(o => o.Outdir)
            .Select(x => !string.IsNullOrEmpty(x))
            .ToReadOnlyReactiveProperty();

        CompressionCmd = new AsyncReactiveCommand(canExecute)
            .WithSubscribe(CompressionAsync);

        // Writes the folder back to the shared config only when it differs from the stored value,
        // so a value equal to the stored one, such as the one loaded above, causes no save.
        this.ObserveProperty(o => o.Outdir).Subscribe(x =>
        {
            if (!string.IsNullOrEmpty(x))
            {
                if (x != Util.Config.Instance.Outdir)
                {
                    Util.Config.Instance.Outdir = x;
                    Util.Config.Save();
                }
            }
        }).AddTo(Disposables);
    }

    /// <summary>
    /// Size caps indexed by Compression.OutSize, from 0 for 1M to 3 for 10M; an OutSize outside
    /// 0..3 makes the lookup throw, and that file goes back to waiting.
    /// </summary>
    private static List<string> Limits { get; } = new List<string> { "1M", "3M", "5M", "10M" };
    public ObservableCollection<Compression> Compressions { get; }
    public AsyncReactiveCommand CompressionCmd { get; }

    private async Task CompressionAsync()
    {
        if (Compressions.Count == 0) return;
        // Non-VIP users may only use the smallest cap (OutSize 0); if any queued item has a larger
        // cap, the VIP command runs and nothing is compressed.
        if (!UserConfig.Instance.IsVip)
        {
            if (Compressions.Any(o => o.OutSize > 0))
            {
                App.AppVm.VipCmd.Execute();
                return;
            }
        }

        Loading = true;
        tokenSource = null;

        // Pulls the number out of a cap label, e.g. "10M" gives 10.
        var regex = new Regex("\\d+", RegexOptions.Compiled);
        await Task.Run(async () =>
        {
            try
            {

                // Iterates a snapshot, so items added or deleted on the UI thread during the run
                // don't disturb enumeration. Items already Done are skipped, so a rerun only
                // processes new files or files whose cap changed.
                foreach (var c in Compressions.ToList())
                {
                    if (c.Done) continue;
                    if (tokenSource?.IsCancellationRequested == true) break;
                    try
                    {
                        // State 1 marks the item busy, which also turns IsEnabled off while it
                        // runs.
                        c.State = 1;
                        c.Progress = 2;
                        int progress = 5;
                        var limitText = Limits[c.OutSize];
                        int limit = Convert.ToInt32(regex.Match(limitText).Value);
                        int limitMb = limit;
                        // Every label in Limits matches one of these, so caps are in megabytes:
                        // "3M" becomes 3 * 1024 * 1024 = 3145728 bytes.
                        if (limitText.Contains("10M") || limitText.Contains("5M") || limitText.Contains("3M") || limitText.Contains("2M") || limitText.Contains("1M"))
                        {
                            limit = limit * 1024 * 1024;
                        }
                        else
                        {
                            limit = limit * 1024;
                        }

                        if (!Directory.Exists(Outdir))
                        {
                            Directory.CreateDirectory(Outdir);
                        }

                        // A file already under the cap is not rewritten: it is marked finished,
                        // with its own path as the output.
                        if (c.Length < limit)
                        {
                            c.State = 2;
                            c.NewLength = c.Length;
                            c.OutFile = c.FileName;
                        }
                        else
                        {
                            //先调整尺寸
                            string ofile = Path.Combine(Outdir, Path.GetFileName(c.FileName).ToLower().Replace(".gif", $"_{limitMb}m.gif"));

                            // The output path is the lowercased source name with the cap appended,
                            // e.g. Cat.GIF at 5M becomes cat_5m.gif in Outdir. The bitmap is
                            // opened only to read its width and height and is disposed at once.
                            var image = new System.Drawing.Bitmap(c.FileName);
                            var w = image.Width;
                            var h = image.Height;
                            image.Dispose();
                            // Scale and lossy carry over between the three phases, so each phase
                            // starts from wherever the previous one stopped.
                            bool isok = false;
                            int lossy = 20;
                            double scale = 1d;

                            // Phase one runs only for images over 800 px on either side that are
                            // not locked to their size. Each pass lowers scale by 0.1 when the
                            // shorter side exceeds 2000 px, otherwise by 0.05, and reruns at lossy
                            // 20.
                            if (w > 800 || h > 800)
                            {
                                if (!c.LockWH)
                                {
                                    double step = Math.Min(w, h) > 2000 ? 0.1 : 0.05;
                                    while (tokenSource?.IsCancellationRequested != true)
                                    {
                                        scale -= step;
                                        await CMDAsync(new[]
                                        {
                                            c.FileName,
                                            "-o",
                                            ofile,
                                            $"--lossy={lossy}",
                                            $"--scale={scale.ToString(CultureInfo.InvariantCulture)}",
                                            "--colors=256",
                                            "--resize-method=sample"
                                        });
                                        var fi = new FileInfo(ofile);
                                        // Reaching the cap ends all compression for this file,
                                        // because isok skips the later phases.
                                        if (fi.Exists && fi.Length < limit)
                                        {
                                            c.NewLength = fi.Length;
                                            isok = true;
                                            break;
                                        }

                                        progress += 2;
                                        c.Progress = progress;

                                        // Shrinking stops once the shorter scaled side drops under
                                        // 400 px or scale falls below 0.4. For example, at
                                        // 1000x900 with step 0.05, scale 0.45 gives 405 px and
                                        // continues, while 0.40 gives 360 px and stops.
                                        if (Math.Min(w * scale, h * scale) < 400)
                                        {
                                            break;
                                        }

                                        if (scale < 0.4)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            // Phase two raises lossy by 20 per pass at the current scale, so
                            // passes run at 40, 60 … 160 and stop after lossy exceeds 150. It also
                            // stops early if the output grew compared with the previous pass,
                            // whose size is held in last.
                            long last = -1;

                            //先调整精度
                            while (!isok && tokenSource?.IsCancellationRequested != true)
                            {
                                lossy += 20;
                                await CMDAsync(new[]
                                {
                                    c.FileName,
                                    "-o",
                                    ofile,
                                    $"--lossy={lossy}",
                                    $"--scale={scale.ToString(CultureInfo.InvariantCulture)}",
                                    "--colors=256",
                                    "--resize-method=sample"
                                });
                                var fi = new FileInfo(ofile);
                                // If gifsicle wrote no output file, reading Length throws, and the
                                // catch below returns the item to waiting.
                                if (fi.Length < limit)
                                {
                                    c.NewLength = fi.Length;
                                    isok = true;
                                    break;
                                }
                                else
                                {
                                    if (last != -1 && fi.Length > last)
                                    {
                                        break;
                                    }
                                }

                                progress += 5;
                                c.Progress = progress;
                                if (lossy > 150)
                                {
                                    //精度达到一定值
                                    break;
                                }

                                last = fi.Length;
                            }
                            //继续调整颜色
                            int colorBits = 8;
                            // Phase three lowers scale by 0.02 while it is above 0.3 and the size
                            // is not locked, and raises lossy by 5 up to 200. It sets colours from
                            // 2^colorBits before decrementing, so passes give 256, 128, 64, then
                            // stay at 64.
                            int colors = 256;
                            while (!isok && tokenSource?.IsCancellationRequested != true)
                            {
                                //精度调整了就继续缩尺寸
                                if (!c.LockWH && scale > 0.3)
                                {
                                    scale -= 0.02f;
                                }

                                if (lossy < 200)
                                {
                                    lossy += 5;
                                }

                                if (colorBits > 5)
                                {
                                    colors = Convert.ToInt32(Math.Pow(2, colorBits--));
                                }

                                // Here the options come first and the input is passed with -i,
                                // unlike the earlier calls.
                                await CMDAsync(new[]
                                {
                                    $"--lossy={lossy}",
                                    $"--colors={colors}",
                                    $"--scale={scale.ToString(CultureInfo.InvariantCulture)}",
                                    "--resize-method=sample",
                                    "-i",
                                    c.FileName,
                                    "-o",
                                    ofile,
                                });
                                var fi = new FileInfo(ofile);
                                if (fi.Exists && fi.Length < limit)
                                {
                                    c.NewLength = fi.Length;
                                    isok = true;
                                    break;
                                }

                                progress += 1;
                                c.Progress = progress;
                                // Gives up only when scale can shrink no further (locked, or under
                                // 0.3), lossy has reached 200 and colours are at their floor. The
                                // oversize output's length is still recorded.
                                if (c.LockWH || scale < 0.3)
                                {
                                    if (lossy >= 200 && colorBits <= 5)
                                    {
                                        //无法再继续压缩
                                        if (fi.Exists)
                                        {
                                            c.NewLength = fi.Length;
                                        }
                                        break;
                                    }
                                }
                            }

                            // State 2 is set whether or not the cap was met, so only comparing
                            // NewLength with the cap tells success.
                            c.State = 2;
                            c.OutFile = ofile;
                        }
                        // Done keeps the next run from reprocessing this file until its OutSize
                        // changes.
                        c.Done = true;
                    }
                    catch (Exception e)
                    {
                        //这个文件失败不影响后面的文件，回到等待状态可以再压缩
                        LogUtil.Error(e, "压缩错误");
                        c.State = 0;
                    }
                }

            }
            catch
            {

            }
        });
        // Loading is reset only after the worker finishes the queue or breaks out on cancellation.
        await Application.Current.Dispatcher.BeginInvoke((() => { Loading = false; }));
    }

    private AsyncReactiveCommand addFileCmd;
    public AsyncReactiveCommand AddFileCmd => addFileCmd ??= new AsyncReactiveCommand()
        .WithSubscribe(AddFileAsync)
        .AddTo(Disposables);

    /// <summary>
    /// Items are built on a pool thread, where each one reads its file size, and added to the
    /// collection one at a time through the dispatcher, so the list fills while Loading is shown.
    /// </summary>
    private async Task AddFileAsync()
    {
        OpenFileDialog d = new OpenFileDialog()
        {
            Multiselect = true,
            Filter = "gif|*.gif",
        };
        var b = d.ShowDialog();
        if (b != true) return;
        Loading = true;
        await Task.Factory.StartNew(() =>
        {
            foreach (var file in d.FileNames)
            {
                var compression = CreateCompression(file);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Compressions.Add(compression);
                });
            }
        });
        Loading = false;
    }

    private AsyncReactiveCommand addFolderCmd;
    public AsyncReactiveCommand AddFolderCmd => addFolderCmd ??= new AsyncReactiveCommand()
        .WithSubscribe(AddFolderAsync)
        .AddTo(Disposables);

    private async Task AddFolderAsync()
    {
        var d = new Microsoft.Win32.OpenFolderDialog()
        {
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
        };
        var b = d.ShowDialog();
        if (b != true) return;
        // Only the chosen folder itself is searched, not its subfolders.
        var files = Directory.GetFiles(d.FolderName, "*.gif");
        Loading = true;
        await Task.Factory.StartNew(() =>
        {
            foreach (var file in files)
            {
                var compression = CreateCompression(file);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Compressions.Add(compression);
                });
            }
        });
        Loading = false;
    }

    private ReactiveCommand clearCmd;
    /// <summary>
    /// Cancels the current gifsicle wait and kills the running process before emptying the list.
    /// The compression loop then sees the cancelled source and stops between passes.
    /// </summary>
    public ReactiveCommand ClearCmd => clearCmd ??= new ReactiveCommand()
        .WithSubscribe(() =>
        {
            try
            {
                tokenSource?.Cancel();
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
                this.instance?.Kill();
            }
            catch (Exception)
            {
                // ignored
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                Compressions.Clear();
            });
        })
        .AddTo(Disposables);

    private ReactiveCommand<Compression> deleteCmd;
    /// <summary>
    /// Removing an item that the running compression loop has already snapshotted does not stop
    /// that item from being processed.
    /// </summary>
    public ReactiveCommand<Compression> DeleteCmd => deleteCmd ??= new ReactiveCommand<Compression>()
        .WithSubscribe(x =>
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Compressions.Remove(x);
            });
        })
        .AddTo(Disposables);

    private ReactiveCommand<string> selectFolderCmd;
    /// <summary>
    /// Cancelling the dialog leaves Outdir and the config unchanged.
    /// </summary>
    public ReactiveCommand<string> SelectFolderCmd => selectFolderCmd ??= new ReactiveCommand<string>()
        .WithSubscribe(x =>
        {
            var d = new Microsoft.Win32.OpenFolderDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };
            var b = d.ShowDialog();
            if (b == true)
            {
                Outdir = d.FolderName;
                Config.Instance.Outdir = d.FolderName;
                Config.Save();
            }
        })
        .AddTo(Disposables);

    /// <summary>
    /// New items start at OutSize 0, the 1M cap, which is the only cap open to non-VIP users.
    /// </summary>
    private Compression CreateCompression(string file)
    {
        var f = new FileInfo(file);
        return new Compression
        {
            Length = f.Length,
            FileName = f.FullName,
            OutSize = 0
        };
    }

    /// <summary>
    /// Each call replaces tokenSource and instance, so ClearCmd targets the latest run. Arguments
    /// containing spaces are wrapped in double quotes, e.g. C:\My Gifs\a.gif becomes "C:\My
    /// Gifs\a.gif". A non-zero exit code is logged, and exceptions, cancellation included, are
    /// logged and swallowed, so the caller goes on to inspect the output file.
    /// </summary>
    private async Task CMDAsync(string[] arguments)
    {
        tokenSource = new CancellationTokenSource();
        var processPath = AppContext.BaseDirectory + "lib\\gifsicle\\x64\\gifsicle.exe ";
        try
        {
            var sb = new StringBuilder();
            foreach (var s in arguments)
            {
                if (s.Contains(" "))
                {
                    sb.Append($"\"{s}\" ");
                }
                else
                {
                    sb.Append($"{s} ");
                }
            }

            instance = Instance.Start(processPath, arguments: sb.ToString());
            var result = await instance.WaitForExitAsync(tokenSource.Token);
            if (result.ExitCode != 0)
            {
                LogUtil.Information(string.Join('\n', result.ErrorData));
                LogUtil.Error($"command failed with exit code {result.ExitCode}: {string.Join('\n', result.ErrorData)}");
            }
        }
        catch (Exception e)
        {
            LogUtil.Error(e.ToString());
        }
    }

    /// <summary>
    /// The most recently started gifsicle process, kept so ClearCmd can kill it.
    /// </summary>
    private IProcessInstance instance;
}

/// <summary>
/// One queued file. OutSize is an index into the cap list, and State is 0 while waiting, 1 while
/// compressing and 2 when finished, as set by CompressionAsync.
/// </summary>
public class Compression : ViewModelBase
{
    public string FileName { get; set; }
    public string Name => Path.GetFileName(FileName);
    public long Length { get; set; }

    private int outSize;
    public int OutSize
    {
        get => outSize;
        // Changing the cap clears Done, so the file is compressed again on the next run. Any
        // assignment, even of the same value, resets State to waiting.
        set
        {
            if (value != outSize)
            {
                Done = false;
            }
            SetProperty(ref outSize, value);
            State = 0;
        }
    }
    public bool LockWH { get; set; }
    private long newLength;
    public long NewLength
    {
        get => newLength;
        set => SetProperty(ref newLength, value);
    }

    private bool done;
    public bool Done
    {
        get => done;
        set => SetProperty(ref done, value);
    }

    private int state;
    public int State
    {
        get => state;
        // IsEnabled follows State and is false only while the item is running (State 1).
        set
        {
            SetProperty(ref state, value);
            IsEnabled = value != 1;
        }
    }

    private bool isEnabled = true;
    public bool IsEnabled
    {
        get => isEnabled;
        set => SetProperty(ref isEnabled, value);
    }

    public string OutFile { get; set; }

    private int progress;
    public int Progress
    {
        get => progress;
        set => SetProperty(ref progress, value);
    }

    private ReactiveCommand openFolderCmd;
    /// <summary>
    /// Opens Explorer with the output file selected; any failure to launch is ignored.
    /// </summary>
    public ReactiveCommand OpenFolderCmd => openFolderCmd ??= new ReactiveCommand()
        .WithSubscribe(() =>
        {
            try { Process.Start("explorer.exe", "/select,\"" + OutFile + "\""); } catch { }
        })
        .AddTo(Disposables);

    private ReactiveCommand openImgCmd;
    /// <summary>
    /// Opens the output with its associated program through the shell and shows any launch error in
    /// a message box. The Process object is closed either way.
    /// </summary>
    public ReactiveCommand OpenImgCmd => openImgCmd ??= new ReactiveCommand()
        .WithSubscribe(() =>
        {
            Process p = new Process();
            ProcessStartInfo psi = new ProcessStartInfo(OutFile);
            p.StartInfo = psi;
            p.StartInfo.UseShellExecute = true;
            try
            {
                p.Start();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                try
                {
                    if (p != null)
                    {
                        p.Close();
                        p = null;
                    }
                }
                catch
                {

                }
            }
        })
        .AddTo(Disposables);
}
