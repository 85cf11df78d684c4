using GifClient.Model;
using GifClient.Util;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using SkiaSharp;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace GifClient.ViewModels
{
    /// <summary>
    /// Previews a decoded GIF, limits the frames to a time range, and exports them with one
    /// rotation and flip.
    /// </summary>
    public class EditorViewModel : ViewModelBase
    {
        private IDialogCoordinator _dialogCoordinator;

        public EditorViewModel(IDialogCoordinator dialogCoordinator)
        {
            _dialogCoordinator = dialogCoordinator;
            // The handler is attached once, here; Start and Stop only toggle the timer, so
            // repeated loads never stack handlers.
            dispatcherTimer.Tick += TimerPreview_Tick;
        }

        private readonly DispatcherTimer dispatcherTimer = new DispatcherTimer();
        //预览区域大小
        private double actualWidth;
        private double actualHeight;
        //GIF 原始尺寸
        private int gifWidth;
        private int gifHeight;

        //GIF 的每一帧（StartTime/EndTime 为毫秒）
        public List<GItem> Items { get; private set; } = new List<GItem>();

        private bool init;
        public bool Init { get { return init; } set { SetProperty(ref init, value); } }
        private bool loading;
        public bool Loading { get { return loading; } set { SetProperty(ref loading, value); } }

        //预览画布尺寸
        private double cWidth;
        public double CWidth { get { return cWidth; } set { SetProperty(ref cWidth, value); } }
        private double cHeight;
        public double CHeight { get { return cHeight; } set { SetProperty(ref cHeight, value); } }

        //当前预览的帧
        private GItem selectedItem;
        public GItem SelectedItem { get { return selectedItem; } set { SetProperty(ref selectedItem, value); } }

        //GIF 总时长、预览位置、裁剪范围（毫秒）
        private double maxTime;
        public double MaxTime { get { return maxTime; } set { SetProperty(ref maxTime, value); } }
        private double pos;
        public double Pos { get { return pos; } set { SetProperty(ref pos, value); } }
        public double StartTime { get; set; }
        public double EndTime { get; set; }

        //旋转角度
        private float angle;
        public float Angle { get { return angle; } set { SetProperty(ref angle, value); RaisePropertyChanged(nameof(ShowAngle)); } }

        private bool flipX;
        public bool FlipX { get { return flipX; } set { SetProperty(ref flipX, value); RaisePropertyChanged(nameof(ShowAngle)); } }

        private bool flipY;
        public bool FlipY { get { return flipY; } set { SetProperty(ref flipY, value); RaisePropertyChanged(nameof(ShowAngle)); } }

        //预览的翻转在旋转之外（vboxct），生成时先翻转再旋转，单向翻转时预览角度取反
        public double ShowAngle { get { return FlipX ^ FlipY ? -Angle : Angle; } }

        private AsyncReactiveCommand<DragEventArgs> dropUploadCmd;
        public AsyncReactiveCommand<DragEventArgs> DropUploadCmd => dropUploadCmd ??= new AsyncReactiveCommand<DragEventArgs>().WithSubscribe(x => DropUploadAsync(x)).AddTo(Disposables);
        public async Task DropUploadAsync(DragEventArgs e)
        {
            // A drop that carries no file list is ignored.
            if (e.Data.GetData(DataFormats.FileDrop) is not string[] files)
            {
                return;
            }
            // Only the first .gif among the dropped files is loaded, and the extension check
            // ignores case.
            var gif = files.FirstOrDefault(s => Path.GetExtension(s).ToLowerInvariant() == ".gif");
            if (gif == null)
            {
                return;
            }
            await AddAsync(gif);
        }

        private AsyncReactiveCommand openGifFileCmd;
        public AsyncReactiveCommand OpenGifFileCmd => openGifFileCmd ??= new AsyncReactiveCommand().WithSubscribe(OpenGifFileAsync).AddTo(Disposables);
        private async Task OpenGifFileAsync()
        {
            var ofd = new OpenFileDialog()
            {
                Multiselect = false,
                Filter = "gif|*.gif",
            };
            if (!ofd.ShowDialog().GetValueOrDefault())
            {
                return;
            }
            await AddAsync(ofd.FileName);
        }

        private async Task AddAsync(string file)
        {
            Loading = true;
            // Decoding writes one PNG per frame into TempDir, so the folder must exist first.
            if (!Directory.Exists(Config.Instance.TempDir))
            {
                Directory.CreateDirectory(Config.Instance.TempDir);
            }
            var items = new List<GItem>();
            int time = 0;
            // Decoding runs off the UI thread. gifWidth and gifHeight are set from there, before
            // the await resumes.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    var size = SKBitmap.DecodeBounds(file);
                    gifWidth = size.Width;
                    gifHeight = size.Height;
                    using var decoder = new GifDecoder(file);
                    for (int i = 0; i < decoder.FrameCount; i++)
                    {
                        var png = Path.Combine(Config.Instance.TempDir, $"{Guid.NewGuid()}.png");
                        var delay = decoder.GetFrame(i, png);
                        // A zero delay becomes 100 ms so that every frame has a length and a timer
                        // interval. Delays 0 and 50 give frames 0–100 and 100–150 ms, total 150.
                        if (delay == 0) delay = 100;
                        // Delay is in seconds for the timer, while StartTime and EndTime are
                        // cumulative milliseconds.
                        items.Add(new GItem() { FileName = png, Delay = delay / 1000d, StartTime = time, EndTime = time + delay });
                        time += delay;
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Error(ex, file);
                    // Any failure discards every decoded frame, so a partly read GIF never
                    // replaces the current one.
                    items.Clear();
                }
            });
            Loading = false;
            // When the file is unreadable or has no frames, the previously loaded GIF and its
            // state stay as they were.
            if (items.Count == 0)
            {
                return;
            }
            Items = items;
            // The range is reset to the whole GIF before MaxTime changes.
            StartTime = 0;
            EndTime = time;
            //CropControl 随 Max 变化按当前范围报回 StartTime/EndTime
            MaxTime = time;
            Pos = 0;
            SelectedItem = items[0];
            Init = true;
            // Init must already be true, or SetCWH only stores the size and the canvas keeps its
            // old dimensions.
            SetCWH(actualWidth, actualHeight);
            // The first interval is frame 0's delay; after that, each tick sets the delay of the
            // frame it shows.
            dispatcherTimer.Interval = TimeSpan.FromSeconds(SelectedItem.Delay);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Always stores the view size so a later load can fit to it; the canvas is computed only
        /// once a GIF is loaded.
        /// </summary>
        public void SetCWH(double w, double h)
        {
            actualWidth = w;
            actualHeight = h;
            if (Init)
            {
                (double w1, double h1, _, _, _) = Utils.Scale(w, h, gifWidth, gifHeight);
                CWidth = w1;
                CHeight = h1;
            }
        }

        //裁剪范围内的帧（帧的中点落在范围内）
        private List<GItem> RangeItems()
        {
            // A frame counts if its midpoint is in range. A 100–200 ms frame has midpoint 150, so
            // it is kept for 120–300 and dropped for 160–300.
            return Items.Where(o => (o.StartTime + o.EndTime) / 2d >= StartTime && (o.StartTime + o.EndTime) / 2d <= EndTime).ToList();
        }

        //在裁剪范围内循环预览
        private void TimerPreview_Tick(object sender, EventArgs e)
        {
            // The range is re-read on every tick so that slider changes apply at once.
            var items = RangeItems();
            if (items.Count == 0)
            {
                // With an empty range, the current frame and interval stay, and the timer keeps
                // running.
                return;
            }
            // If the current frame is outside the range, IndexOf gives -1, and (-1 + 1) % n
            // restarts at the first in-range frame. With 3 frames, index 2 wraps to 0.
            SelectedItem = items[(items.IndexOf(SelectedItem) + 1) % items.Count];
            Pos = SelectedItem.StartTime;
            dispatcherTimer.Interval = TimeSpan.FromSeconds(SelectedItem.Delay);
        }

        private AsyncReactiveCommand<string> reStartCmd;
        public AsyncReactiveCommand<string> ReStartCmd => reStartCmd ??= new AsyncReactiveCommand<string>().WithSubscribe(async x =>
        {
            // "no" skips the confirmation, as used after a successful export.
            if (x != "no")
            {
                var dialog = new CustomDialog { DialogContentMargin = new GridLength(0), Background = System.Windows.Media.Brushes.Transparent };
                var vvm = new MsgViewModel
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
                dialog.Content = new Views.MsgView { DataContext = vvm };
                await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
                await dialog.WaitUntilUnloadedAsync();
                // Closing or declining the prompt leaves the loaded GIF untouched.
                if (!vvm.DialogResult.GetValueOrDefault())
                {
                    return;
                }
            }
            dispatcherTimer.Stop();
            Init = false;
            SelectedItem = null;
            Items = new List<GItem>();
            Pos = 0;
            MaxTime = 0;
        }).AddTo(Disposables);

        private AsyncReactiveCommand startGenerateCmd;
        public AsyncReactiveCommand StartGenerateCmd => startGenerateCmd ??= new AsyncReactiveCommand().WithSubscribe(async () =>
        {
            // The range is captured when the command starts, so changing it while the dialogs are
            // open does not change the export.
            var items = RangeItems();
            if (items.Count == 0)
            {
                return;
            }
            var dialog = new CustomDialog { DialogContentMargin = new GridLength(0), Background = System.Windows.Media.Brushes.Transparent };
            var vm = new SaveSettingViewModel
            {
                CloseAction = async () =>
                {
                    await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
                }
            };
            vm.ChicunShow = Visibility.Visible;
            vm.HuazhiShow = Visibility.Visible;
            vm.FileName.Value = Path.GetFileName(Utils.GetName(Path.Combine(vm.Outdir.Value, "Gifify.gif")));
            dialog.Content = new Views.SaveSettingView { DataContext = vm };
            await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
            await dialog.WaitUntilUnloadedAsync();
            if (!vm.DialogResult.GetValueOrDefault())
            {
                return;
            }

            var rvm = new ResultViewModel();
            // The result view reuses the same dialog, so closing it hides that dialog.
            rvm.CloseAction = async () =>
            {
                await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
            };
            rvm.FileName = vm.FileName.Value;
            rvm.Outdir = vm.Outdir.Value;
            rvm.RunAction = () =>
            {
                // The output canvas is the GIF's own size with a fully transparent background.
                var option = new GMOption()
                {
                    BgColor = "#00000000",
                    Width = gifWidth,
                    Height = gifHeight,
                };
                foreach (var item in items)
                {
                    // Clones carry the rotation and flip, so the preview's frames are never
                    // modified. Every frame gets the same angle and flip.
                    var g = (GItem)item.Clone();
                    g.Angle = Angle;
                    g.FlipX = FlipX;
                    g.FlipY = FlipY;
                    option.Items.Add(g);
                }
                var filename = Path.Combine(vm.Outdir.Value, vm.FileName.Value);
                if (!filename.ToLower().EndsWith(".gif"))
                {
                    filename += ".gif";
                }
                var fi = new FileInfo(filename);
                // An existing target is deleted; otherwise its folder is created if missing.
                if (fi.Exists)
                {
                    fi.Delete();
                }
                else if (!fi.Directory.Exists)
                {
                    fi.Directory.Create();
                }
                // Huazhi and Chicun index these tables, so an index outside them throws. This tool
                // offers six sizes, without 1280.
                var quality = new int[] { 60, 80, 100 }[vm.Huazhi];
                var maxS = new int[] { 240, 360, 450, 480, 750, 790 }[vm.Chicun];
                // The output always keeps the original aspect ratio.
                option.ComputeOutputSize(WidthHeightRatio.Original, maxS);
                var gu = new ImgUtil();
                gu.Generate(option, filename, quality, Config.Instance.TempDir);

                var f = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify");
                string dbFileName = Path.Combine(f, "data.db");
                // The database file lives inside this folder, so the folder is created first.
                if (!Directory.Exists(f))
                {
                    Directory.CreateDirectory(f);
                }
                using var db = new LiteDB.LiteDatabase(dbFileName);
                var col = db.GetCollection<History>("History", LiteDB.BsonAutoId.ObjectId);
                var h = new History
                {
                    Name = Path.GetFileNameWithoutExtension(filename),
                    Img = filename,
                    CreateTime = DateTime.Now,
                    FileSize = new FileInfo(filename).Length,
                    Size = $"{option.OWidth}x{option.OHeight}"
                };
                // A unique index: a second record with an identical CreateTime would be rejected.
                col.EnsureIndex(x => x.CreateTime, true);
                col.Insert(h);
            };
            dialog.Content = new Views.ResultView { DataContext = rvm };
            await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
            await dialog.WaitUntilUnloadedAsync();
            // After a successful export, the tool resets without asking.
            if (rvm.DialogResult.GetValueOrDefault())
            {
                ReStartCmd.Execute("no");
            }
        }).AddTo(Disposables);
    }
}
