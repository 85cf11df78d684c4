/*
 * Loads a dropped or chosen video, shows preview frames at the selected start or end time, manages
 * image overlay layers and exports the selected clip as a GIF. Selection changes set a shared
 * target position and signal an AutoResetEvent. A background loop waits on that event and draws
 * the frame into a WriteableBitmap on the UI thread. Export builds an FFmpeg filter graph from
 * copies of the layers and runs two passes: first a palette image, then the GIF that uses it. Each
 * finished export is recorded in a LiteDB history collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Path = System.IO.Path;
using Brushes = System.Windows.Media.Brushes;
using MahApps.Metro.Controls.Dialogs;
using Serilog;
using GifClient.Model;
using GifClient.Util;
using GifClient.Views;
using Microsoft.Win32;
using SkiaSharp;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using FFMediaToolkit;
using FFMediaToolkit.Decoding;
using FFMpegCore;
using LiteDB;
using System.Reactive.Linq;
using System.Threading;

namespace GifClient.ViewModels;

/// <summary>
/// Commands are created lazily on first access and added to Disposables, so they are disposed
/// together with the view model.
/// </summary>
public class Video2GifViewModel : ViewModelBase
{
    /// <summary>
    /// Auto-reset, so several signals before the preview loop wakes still cause one redraw of the
    /// latest position.
    /// </summary>
    private AutoResetEvent resetEvent;
    private int vWidth; // 视频宽度
    private int vHeight; // 视频高度

    //视频实际宽度
    public ReactivePropertySlim<double> ActualHeight { get; } = new();
    public ReactivePropertySlim<double> ActualWidth { get; } = new();
    //视频区域宽度
    public ReactivePropertySlim<double> VidoeWidth { get; } = new();
    public ReactivePropertySlim<double> VidoeHeight { get; } = new();

    // 视频地址
    public ReactiveProperty<string> VFile { get; } = new();

    private IDialogCoordinator _dialogCoordinator;
    /// <summary>
    /// Position requested by the selection sliders; it is written by the selection subscription and
    /// AddAsync and read by the preview loop.
    /// </summary>
    private TimeSpan pos = TimeSpan.Zero;
    /// <summary>
    /// Position last drawn. It starts one day away from any real position so that the first update
    /// after loading never matches pos and always draws.
    /// </summary>
    private TimeSpan shownPos = TimeSpan.FromDays(1);
    private bool init;
    private int fpsTip;
    private string fps;
    private string osiz;
    private TimeSpan start;
    private TimeSpan end;
    private TimeSpan maxTime;
    private bool loading;
    private double scale;
    private WriteableBitmap vCont;
    private MediaFile mediaFile;

    /// <summary>
    /// The dialog coordinator is used for every modal dialog this view model shows.
    /// </summary>
    public Video2GifViewModel(IDialogCoordinator dialogCoordinator)
    {
        _dialogCoordinator = dialogCoordinator;
        Layers = new ReactiveCollection<GLayer>();
        resetEvent = new AutoResetEvent(false);
        // Either selection edge changing moves the preview to that edge. DistinctUntilChanged
        // drops repeated equal times and the 100 ms delay lets slider moves settle before the
        // signal.
        Observable.Merge([this.ObserveProperty(o => o.SelectionStart), this.ObserveProperty(o => o.SelectionEnd)]).DistinctUntilChanged()
            .Delay(TimeSpan.FromMilliseconds(100)).Subscribe(x =>
          {
              pos = x;
              resetEvent.Set();
          });
        // Long-running preview loop. It sleeps on the event, waits another 100 ms, draws, and
        // exits once Disposables is disposed.
        Task.Factory.StartNew(() =>
        {
            do
            {
                //等待信号
                resetEvent.WaitOne();
                // The extra pause coalesces signals that arrive just after the wake, because
                // update reads pos only once.
                Task.Delay(100).Wait();
                update();
            } while (!Disposables.IsDisposed);
        });
        //释放时唤醒等待的线程，让它退出循环
        Disposables.Add(System.Reactive.Disposables.Disposable.Create(() => resetEvent.Set()));
    }

    public IDialogCoordinator DialogCoordinator
    {
        get => _dialogCoordinator;
        set => _dialogCoordinator = value;
    }

    public bool Init
    {
        get => init;
        set => SetProperty(ref init, value);
    }

    public int FPSTip
    {
        get => fpsTip;
        set => SetProperty(ref fpsTip, value);
    }

    public string FPS
    {
        get => fps;
        set => SetProperty(ref fps, value);
    }

    public string Osiz
    {
        get => osiz;
        set => SetProperty(ref osiz, value);
    }

    public TimeSpan SelectionStart
    {
        get => start;
        set => SetProperty(ref start, value);
    }

    public TimeSpan SelectionEnd
    {
        get => end;
        set => SetProperty(ref end, value);
    }

    public TimeSpan MaxTime
    {
        get => maxTime;
        set => SetProperty(ref maxTime, value);
    }

    public bool Loading
    {
        get => loading;
        set => SetProperty(ref loading, value);
    }

    //缩放比例
    public double Scale
    {
        get => scale;
        set => SetProperty(ref scale, value);
    }

    //logo
    public ReactiveCollection<GLayer> Layers { get; }

    // 视频显示内容支持绑定
    public WriteableBitmap VCont
    {
        get => vCont;
        set => SetProperty(ref vCont, value);
    }

    public MediaFile MediaFile
    {
        get => mediaFile;
        set => mediaFile = value;
    }

    //dpi信息
    public double DpiX { get; set; }
    public double DpiY { get; set; }

    private AsyncReactiveCommand<DragEventArgs> dropUploadCmd;
    /// <summary>
    /// Exposes DropUploadAsync as a bindable command for the drop event.
    /// </summary>
    public AsyncReactiveCommand<DragEventArgs> DropUploadCmd
    {
        get
        {
            return dropUploadCmd ??= new AsyncReactiveCommand<DragEventArgs>().WithSubscribe(x => DropUploadAsync(x)).AddTo(Disposables);
        }
    }

    /// <summary>
    /// Returns quietly when the drop holds no file list or no supported video. Otherwise it loads
    /// the first matching file and ignores the rest.
    /// </summary>
    public async Task DropUploadAsync(DragEventArgs e)
    {
        if (e.Data.GetData(System.Windows.DataFormats.FileDrop) is not string[] files)
        {
            return;
        }

        if (files.Length == 0)
        {
            return;
        }

        var media = new[] { ".mp4", ".mov", ".avi", ".wmv" };
        // The extension is lowercased, so ".MP4" and ".mp4" both match.
        var videos = files.Where(s => media.Contains(System.IO.Path.GetExtension(s).ToLowerInvariant())).ToList();
        if (videos.Count == 0)
        {
            return;
        }

        // AddAsync clears Loading again on both the size-refusal path and the success path.
        Loading = true;
        await AddAsync(videos[0]);
    }

    private ReactiveCommand<DragEventArgs> dragEnterCmd;
    public ReactiveCommand<DragEventArgs> DragEnterCmd
    {
        get
        {
            return dragEnterCmd ??= new ReactiveCommand<DragEventArgs>().WithSubscribe(e =>
            {
                // Shows the copy cursor only for file drops, which is the only data
                // DropUploadAsync accepts.
                e.Effects = e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop)
                ? DragDropEffects.Copy
                : DragDropEffects.None;
            }).AddTo(Disposables);
        }
    }

    private AsyncReactiveCommand openGifFileCmd;
    public AsyncReactiveCommand OpenGifFileCmd
    {
        get
        {
            return openGifFileCmd ??= new AsyncReactiveCommand().WithSubscribe(OpenGifFileAsync).AddTo(Disposables);
        }
    }

    /// <summary>
    /// Cancelling the file dialog leaves the current video and state unchanged.
    /// </summary>
    private async Task OpenGifFileAsync()
    {
        var d = new OpenFileDialog
        {
            Multiselect = false,
            Filter = "Video|*.mp4;*.avi;*.wmv;*.mov"
        };

        if (d.ShowDialog() != true)
        {
            return;
        }

        Loading = true;
        await AddAsync(d.FileName);
    }

    /// <summary>
    /// Files over 104857600 bytes (100 MiB) get a message dialog and are not opened. Otherwise the
    /// previous MediaFile is disposed, the new one is opened, and the preview, bitmap and selection
    /// are reset.
    /// </summary>
    private async Task AddAsync(string fn)
    {
        var fInfo = new FileInfo(fn);
        if (fInfo.Length > 104857600)
        {
            var dialog = new CustomDialog()
            {
                DialogContentMargin = new GridLength(0),
                Background = Brushes.Transparent
            };
            var msgVm = new MsgViewModel()
            {
                Text = LanguageManager.CurrentLanguage["VideoViptip2"] as string,
                ButtonText2Show = true,
                ButtonText2 = "Close",
                CloseAction = async () => await _dialogCoordinator.HideMetroDialogAsync(this, dialog),
            };
            dialog.Content = new MsgView
            {
                DataContext = msgVm
            };
            await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
            Loading = false;
            return;
        }

        if (!Directory.Exists(GModel.ProjectPath))
        {
            Directory.CreateDirectory(GModel.ProjectPath);
        }
        VFile.Value = fn;
        // The previous decoder is released before its reference is replaced.
        MediaFile?.Dispose();
        MediaFile = MediaFile.Open(fn);
         var inf = MediaFile.Video.Info;
        // The frame size feeds layout scaling, logo sizing and the export size. Utils.Scale
        // receives the container size and the frame size, and its first, second and fifth results
        // become the displayed size and Scale.
        vWidth = inf.FrameSize.Width;
        vHeight = inf.FrameSize.Height;
        (VidoeWidth.Value, VidoeHeight.Value, _, _, Scale) = Utils.Scale(ActualWidth.Value, ActualHeight.Value, vWidth, vHeight);
        Loading = false;
        Init = true;
        if (VCont != null)
        {
            VCont = null;
        }
        // The bitmap has the frame's exact size, because update writes whole frames straight into
        // its back buffer using its stride.
        VCont = new WriteableBitmap(MediaFile.Video.Info.FrameSize.Width, MediaFile.Video.Info.FrameSize.Height, DpiX, DpiY, System.Windows.Media.PixelFormats.Bgr24, null);
        pos = TimeSpan.Zero;
        // Resetting shownPos together with pos makes the signal below draw the first frame of the
        // new file.
        shownPos = TimeSpan.FromDays(1);
        resetEvent.Set();
        MaxTime = inf.Duration;
        SelectionStart = TimeSpan.Zero;
        // Default selection: a clip longer than 5 s selects 0–5 s, and anything else selects 0–1
        // s. For example, a 3 s clip gives a 0–1 s selection.
        if (MaxTime.TotalSeconds > 5)
        {
            SelectionEnd = TimeSpan.FromSeconds(5);
        }
        else
        {
            SelectionEnd = TimeSpan.FromSeconds(1);
        }
    }

    private ReactiveCommand addLogoCmd;
    //添加logo
    public ReactiveCommand AddLogoCmd
    {
        get
        {
            // Adds an image layer from a picked file. Only the path is stored; the Bitmap is
            // opened only to read its pixel size and is then disposed.
            return addLogoCmd ??= new ReactiveCommand().WithSubscribe(() =>
            {
                var d = new OpenFileDialog
                {
                    Multiselect = false,
                    Filter = "image|*.png;*.jpg;*.jpeg;*.bmp"
                };

                if (d.ShowDialog() != true)
                {
                    return;
                }
                var fn = d.FileName;
                // The bounding box is 25% of each video side, capped at 100. For a 1920x1080 video
                // that is min(480, 100) and min(270, 100), so 100x100.
                using (var img = new Bitmap(d.FileName))
                {
                    (var w, var h, _, _, _) = Utils.Scale(Math.Min(vWidth * 0.25, 100), Math.Min(vHeight * 0.25, 100), img.Width, img.Height);
                    // Each new layer starts at a random X and Y in 5–19 and is marked IsVip, which
                    // makes StartGenerateCmd send non-VIP users to VipCmd.
                    var l = new GLayer
                    {
                        Id = Guid.NewGuid().ToString(),
                        IsImg = true,
                        Logo = fn,
                        W = w,
                        H = h,
                        X = new Random().Next(5, 20),
                        Y = new Random().Next(5, 20),
                        IsVip = true
                    };
                    Layers.Add(l);
                }
            }).AddTo(Disposables);
        }
    }

    private ReactiveCommand<string> deletLayerCmd;
    public ReactiveCommand<string> DeletLayerCmd
    {
        get
        {
            // Removes the layer with the given Id. Any exception raised by the lookup or the
            // removal is swallowed.
            return deletLayerCmd ??= new ReactiveCommand<string>().WithSubscribe(x =>
            {
                try
                {
                    var t = Layers.FirstOrDefault(o => o.Id == x);
                    Layers.Remove(t);
                }
                catch { }
            }).AddTo(Disposables);
        }
    }

    private AsyncReactiveCommand<string> reStartCmd;
    public AsyncReactiveCommand<string> ReStartCmd
    {
        get
        {
            // Returns to the empty state. The argument "no" skips the confirmation; any other
            // value asks first, and only when a video is loaded.
            return reStartCmd ??= new AsyncReactiveCommand<string>().WithSubscribe(async x =>
            {
                if (x != "no")
                {
                    //这里需要提示
                    if (!Init)
                    {
                        return;
                    }
                    var dialog = new CustomDialog()
                    {
                        DialogContentMargin = new GridLength(0),
                        Background = Brushes.Transparent
                    };
                    var vvm = new MsgViewModel()
                    {
                        Text = LanguageManager.CurrentLanguage["ExportLoadingTip"] as string,
                        ButtonText1Show = true,
                        ButtonText2Show = true,
                        ButtonText1 = LanguageManager.CurrentLanguage["MsgButtonText1"] as string,
                        ButtonText2 = LanguageManager.CurrentLanguage["MsgButtonText2"] as string,
                        CloseAction = async () =>
                        {
                            await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
                        }
                    };
                    dialog.Content = new MsgView
                    {
                        DataContext = vvm
                    };
                    await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
                    // The dialog result is read only after the view unloads, which is when the
                    // user has answered.
                    await dialog.WaitUntilUnloadedAsync();
                    if (vvm.DialogResult != true)
                    {
                        return;
                    }
                }

                // Clearing Init and VFile returns the page to its no-video state. The open
                // MediaFile is kept until the next AddAsync.
                Init = false;
                VFile.Value = "";
            }).AddTo(Disposables);
        }
    }

    private AsyncReactiveCommand startGenerateCmd;
    //开始合成
    public AsyncReactiveCommand StartGenerateCmd
    {
        get
        {
            // Checks VIP limits, asks for output settings, then runs the FFmpeg export inside the
            // result dialog. A confirmed result resets the page.
            return startGenerateCmd ??= new AsyncReactiveCommand().WithSubscribe(async () =>
            {
                // 判断vip
                if (!UserConfig.Instance.IsVip)
                {
                    // Without VIP, any VIP layer or a selection longer than 15 s opens VipCmd
                    // instead of exporting. For example, 2 s to 20 s is 18 s and is refused.
                    if (Layers.Any(o => o.IsVip) || (SelectionEnd - SelectionStart).TotalSeconds > 15)
                    {
                        App.AppVm.VipCmd.Execute();
                        return;
                    }
                }
                var dialog = new CustomDialog()
                {
                    DialogContentMargin = new GridLength(0),
                    Background = Brushes.Transparent
                };

                var vm = new SaveSettingViewModel();
                vm.CloseAction = async () =>
                {
                    await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
                };
                vm.ChicunShow = Visibility.Visible;
                vm.HuazhiShow = Visibility.Visible;
                vm.LiucanShow = Visibility.Visible;
                vm.FileName.Value = Path.GetFileName(Utils.GetName(Path.Combine(vm.Outdir.Value, "Gifify.gif")));
                // Layers are cloned because the export loop overwrites W and H of centred layers,
                // and those changes must not reach the layers shown on screen.
                var layers = new List<GLayer>();
                foreach (var l in Layers)
                {
                    layers.Add((GLayer)l.Clone());
                }
                dialog.Content = new SaveSettingView
                {
                    DataContext = vm
                };
                await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
                await dialog.WaitUntilUnloadedAsync();
                if (vm.DialogResult != true)
                {
                    return;
                }
                //显示一个正在转化的窗口
                var rvm = new ResultViewModel();
                rvm.CloseAction = async () =>
                {
                    await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
                };
                rvm.FileName = vm.FileName.Value;
                rvm.Outdir = vm.Outdir.Value;

                // Runs both FFmpeg passes synchronously through Wait and then writes the history
                // entry. Everything it needs is captured from the settings view model and the
                // cloned layers.
                rvm.RunAction = () =>
                {


                    // Huazhi chooses 60, 80 or 100. The value is used as 400 × quality for the
                    // video bitrate, so 80 gives 32000.
                    var quality = new int[] { 60, 80, 100 }[vm.Huazhi];
                    // Chicun chooses the longer output side. Index 3 (480) keeps the source size
                    // when both sides are under 480. Otherwise the longer side is set and the
                    // other is -1, so FFmpeg keeps the aspect ratio: 1920x1080 at index 2 gives
                    // "450:-1", and 1080x1920 gives "-1:450".
                    var maxSide = new int[] { 240, 360, 450, 480, 750,790,1280 }[vm.Chicun];
                    //输出
                    var outSize = vm.Chicun == 3 ? Math.Max(vWidth, vHeight) < maxSide ? $"{vWidth}:{vHeight}" : vWidth < vHeight ? $"-1:{maxSide}" : $"{maxSide}:-1"
                    : vWidth < vHeight ? $"-1:{maxSide}" : $"{maxSide}:-1";
                    // A centred logo is 100 px in the output GIF. The side is converted to source
                    // pixels because overlay runs before the final scale.
                    var centeredLogoSide = 100;//表示原图片1:1的标准

                    var outSizeParts = outSize.Split(':');
                    //调整成1:1格式
                    if (outSizeParts[0] == "-1")
                    {
                        // Example: a 1080x1920 source with "-1:450" gives 100 × 1920 / 450 ≈
                        // 426.7, which rounds to 427 source pixels. When the size is kept
                        // ("vW:vH"), neither branch runs and the side stays 100.
                        centeredLogoSide = Convert.ToInt32(centeredLogoSide * (vHeight) / Convert.ToDouble(outSizeParts[1]));
                    }
                    else if (outSizeParts[1] == "-1")
                    {
                        centeredLogoSide = Convert.ToInt32(centeredLogoSide * (vWidth) / Convert.ToDouble(outSizeParts[0]));
                    }
                    // Both passes seek to SelectionStart and read SelectionEnd − SelectionStart.
                    // The palette is therefore built from exactly the frames that are encoded.
                    var gifArgs = FFMpegArguments
                    .FromFileInput(VFile.Value, true, options => options.Seek(SelectionStart).WithDuration(SelectionEnd - SelectionStart));

                    var paletteArgs = FFMpegArguments
                    .FromFileInput(VFile.Value, true, options => options.Seek(SelectionStart).WithDuration(SelectionEnd - SelectionStart));
                    //这个数组存筛选的效果
                    var ovs = new List<string>();
                    var index = 1;
                    foreach (var l in layers)
                    {
                        string xy;
                        // X and Y both equal to -10 marks a centred layer. It is placed with
                        // (W-w)/2:(H-h)/2 and resized to the square centeredLogoSide.
                        if (l.X == -10 && l.Y == -10)
                        {
                            xy = $"(W-w)/2:(H-h)/2";
                            l.W = centeredLogoSide;
                            l.H = centeredLogoSide;
                        }
                        else
                        {
                            xy = $"{Convert.ToInt32(l.X)}:{Convert.ToInt32(l.Y)}";
                        }

                        // Logo inputs are numbered from 1 because input 0 is the video. The first
                        // overlay draws on [0:v], and each later one draws on the previous
                        // [v{index-1}]. Two layers give [v1], then [v2].
                        if (index == 1)
                        {
                            ovs.Add($"[{index}:v]scale={Convert.ToInt32(l.W)}:{Convert.ToInt32(l.H)}[s{index}];[0:v][s{index}]overlay={xy}[v{index}]");
                        }
                        else
                        {
                            ovs.Add($"[{index}:v]scale={Convert.ToInt32(l.W)}:{Convert.ToInt32(l.H)}[s{index}];[v{index - 1}][s{index}]overlay={xy}[v{index}]");
                        }
                        // Every logo is added to both passes in the same order, so the input
                        // numbers in the filter graph match in each pass.
                        gifArgs = gifArgs.AddFileInput(l.Logo, true);
                        paletteArgs = paletteArgs.AddFileInput(l.Logo, true);
                        index++;
                    }
                    var outfile = Path.Combine(vm.Outdir.Value, vm.FileName.Value);
                    // A ".gif" extension is appended when missing, so "clip" becomes "clip.gif".
                    if (!outfile.ToLower().EndsWith(".gif"))
                    {
                        outfile += ".gif";
                    }
                    FileInfo finfo = new FileInfo(outfile);
                    // An existing file is deleted so the output can take its place. If deletion
                    // fails, Utils.GetName supplies another name in the same folder, and that name
                    // is also written back to the settings.
                    if (finfo.Exists)
                    {
                        try
                        {
                            finfo.Delete();
                        }
                        catch
                        {
                            vm.FileName.Value = Path.GetFileName(Utils.GetName(Path.Combine(vm.Outdir.Value, vm.FileName.Value)));
                            outfile = Path.Combine(vm.Outdir.Value, vm.FileName.Value);
                        }
                    }
                    else if (!finfo.Directory.Exists)
                    {
                        finfo.Directory.Create();
                    }
                    // With no layers the graph is just "scale=outSize". With two layers it is
                    // "[1:v]…[v1],[2:v]…[v2],[v2]scale=outSize". The same string is used in both
                    // passes.
                    var filtercomplex = ovs.Count == 0 ? "-filter_complex scale=" + outSize : $"-filter_complex {String.Join(",", ovs)},[v{layers.Count}]scale={outSize}";
                    //需要先调色板
                    var paletteDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GifAdvanced");
                    // The palette is written to Documents\GifAdvanced\palette.png and overwritten
                    // on every export.
                    var palettePath = System.IO.Path.Combine(paletteDir, "palette.png");
                    if (!Directory.Exists(paletteDir))
                    {
                        Directory.CreateDirectory(paletteDir);
                    }
                    // First pass: the filter graph ends with ":flags=lanczos,palettegen", which
                    // produces the palette image. The frame rate comes from Liucan as 7, 10 or 15
                    // fps.
                    paletteArgs.OutputToFile(
                        palettePath,
                        true,
                        options => options
                            .WithCustomArgument(filtercomplex + ":flags=lanczos,palettegen")
                            .WithFramerate((new int[] { 7, 10, 15 })[vm.Liucan])
                    .WithVideoBitrate(400 * quality)
                    ).ProcessAsynchronously(true).Wait();
                    //开始输出
                    gifArgs = gifArgs.AddFileInput(palettePath, false);

                    // The palette is added as the last input, so its index is layers.Count + 1 (1
                    // with no layers, 3 with two). The scaled stream is labelled [x] and mapped
                    // through paletteuse. Loop(0) is passed to the GIF output.
                    gifArgs
                  .OutputToFile(
                      outfile,
                      true,
                      options => options
                          .WithCustomArgument($"{filtercomplex}[x];[x][{layers.Count + 1}:v]paletteuse")
                        .Loop(0)
                        .WithFramerate((new int[] { 7, 10, 15 })[vm.Liucan])
                    .WithVideoBitrate(400 * quality)
                  ).ProcessAsynchronously(true).Wait();
                    //生成gif后获取尺寸
                    var size = SkiaSharp.SKBitmap.DecodeBounds(outfile);
                    // DecodeBounds reads only the GIF's width and height, which are stored in the
                    // history entry as "WxH" together with the name, path, file size and creation
                    // time.
                    using var db = new LiteDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify", "data.db"));
                    var col = db.GetCollection<History>("History");
                    var hi = new History()
                    {
                        Name = System.IO.Path.GetFileNameWithoutExtension(outfile),
                        Img = outfile,
                        CreateTime = DateTime.Now,
                        FileSize = new System.IO.FileInfo(outfile).Length,
                        Size = size.Width + "x" + size.Height
                    };
                    // The CreateTime index is declared unique, so two entries with the same
                    // timestamp are not accepted.
                    col.EnsureIndex(x => x.CreateTime, true);
                    col.Insert(hi);
                };
                dialog.Content = new ResultView
                {
                    DataContext = rvm
                };
                await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
                await dialog.WaitUntilUnloadedAsync();
                // A confirmed result dialog resets the page through ReStartCmd, using "no" to skip
                // the confirmation.
                if (rvm.DialogResult == true)
                {
                    ReStartCmd.Execute("no");
                }
            }).AddTo(Disposables);
        }
    }

    private ReactiveCommand cancelSelectLayerCmd;
    public ReactiveCommand CancelSelectLayerCmd
    {
        get
        {
            // Clears the selection flag on every layer.
            return cancelSelectLayerCmd ??= new ReactiveCommand().WithSubscribe(() =>
            {
                foreach (var l in Layers)
                {
                    if (l.IsSelected)
                    {
                        l.IsSelected = false;
                    }
                }
            }).AddTo(Disposables);
        }
    }

    //对页面宽高进行相应的处理
    public void SetCWH(double w, double h)
    {
        // Stores the container size. The displayed video size and Scale are recomputed only while
        // a video is loaded, because vWidth and vHeight are not set before that.
        ActualWidth.Value = w;
        ActualHeight.Value = h;
        if (Init)
        {
            (var w1, var h1, _, _, var s) = Utils.Scale(ActualWidth.Value, ActualHeight.Value, vWidth, vHeight);
            Scale = s;
            VidoeWidth.Value = w1;
            VidoeHeight.Value = h1;
        }
    }

    /// <summary>
    /// Called only from the preview loop. It draws the frame at pos into VCont and skips the work
    /// when that position is already shown or no bitmap exists.
    /// </summary>
    private void update()
    {
        // shownPos is updated before the draw, so a failed frame at the same position is not
        // retried until pos changes.
        if (pos == shownPos || VCont == null)
        {
            return;
        }
        shownPos = pos;
        try
        {
            // WriteableBitmap belongs to the UI thread, so the frame is written synchronously
            // through the dispatcher. Exceptions are logged and the loop keeps running.
            Application.Current.Dispatcher.Invoke(() =>
            {
                VCont.Lock();
                try
                {
                    // The frame is decoded straight into the locked back buffer. Lock and Unlock
                    // in finally keep WPF from rendering a partly written buffer.
                    if (MediaFile.Video.TryGetFrame(pos, VCont.BackBuffer, VCont.BackBufferStride))
                    {
                        // Marking the whole frame dirty makes WPF redraw the updated pixels after
                        // Unlock.
                        VCont.AddDirtyRect(new Int32Rect(0, 0, MediaFile.Video.Info.FrameSize.Width, MediaFile.Video.Info.FrameSize.Height));
                    }
                }
                finally
                {
                    VCont.Unlock();
                }
            });
        }
        catch (Exception e) { LogUtil.Error(e, "预览错误"); }
    }
}
