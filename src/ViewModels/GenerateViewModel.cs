/*
 * Runs a GIF editor session: image files become frames, text and logo layers sit on top, and the
 * finished animation is exported. Dropped or picked files go through AddAsync on a worker thread.
 * Each one is EXIF-rotated, capped at 1280 px on its long side, saved as a numbered PNG in the
 * project folder and added to Gm.Items on the UI thread. The first image fixes the canvas size, so
 * SetCWH should have supplied the view size before any file is added. A DispatcherTimer cycles
 * SelectedItem through the frames as a preview, and Ratio and SetCWH refit the canvas.
 * StartGenerateCmd collects save settings, builds a GMOption snapshot, calls ImgUtil.Generate and
 * logs the result to a LiteDB history file.
 */
using GifClient.Model;
using GifClient.Util;
using Microsoft.Win32;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using SixLabors.ImageSharp;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Threading;

namespace GifClient.ViewModels
{
    public class GenerateViewModel : ViewModelBase
    {
        /// <summary>
        /// Shows and hides the MahApps metro dialogs in ReStartCmd and StartGenerateCmd, with this
        /// view model as the dialog context.
        /// </summary>
        private IDialogCoordinator _dialogCoordinator;

        public IDialogCoordinator DialogCoordinator
        {
            get { return _dialogCoordinator; }
            set { _dialogCoordinator = value; }
        }

        /// <summary>
        /// Creates an empty model and the default layer template, then wires the reactive reactions
        /// to Delay, SelectedLayer and Ratio and fills the font list.
        /// </summary>
        public GenerateViewModel(IDialogCoordinator dialogCoordinator)
        {
            _dialogCoordinator = dialogCoordinator;
            Gm = new GModel();
            // Starts from a template layer that is not in Gm.Layers. DistinctUntilChanged skips
            // reassignment of the same instance, and RaiseLatestValueOnSubscribe makes the
            // subscriber below run at once with this initial value.
            SelectedLayer = new ReactiveProperty<GLayer>(initGLayer(), ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
            FontFamilys = new List<System.Windows.Media.FontFamily>();

            // Pushes a new Delay to every existing frame. Zero or negative values are ignored, so
            // frames keep their previous delay.
            this.ObserveProperty(o => o.Delay).Subscribe(x =>
            {
                if (x > 0)
                {
                    foreach (var item in Gm.Items)
                    {
                        item.Delay = x;
                    }
                }
            }).AddTo(Disposables);

            // Sets the settings-panel flags. A null or unselected layer clears CurLayerIsImg, an
            // image layer sets it, and a text layer turns on ShowTextSetting. ShowTextSetting is
            // never switched off here.
            SelectedLayer.Subscribe(x =>
            {
                if (x == null || !x.IsSelected)
                {
                    CurLayerIsImg = false;
                    return;
                }
                if (x.IsImg)
                {
                    CurLayerIsImg = true;
                    return;
                }
                ShowTextSetting = true;
                CurLayerIsImg = false;
            }).AddTo(Disposables);

            // Refits the canvas for the chosen aspect ratio. Nothing happens until a first image
            // has set the canvas (Init) and the view size is known.
            this.ObserveProperty(o => o.Ratio).Subscribe(o =>
            {
                if (!Init || ActualWidth == 0 || ActualHeight == 0)
                {
                    return;
                }
                // Cleared first so that only the Round branch leaves a nonzero radius, which
                // SetCWH reads as round mode being on.
                Gm.Round = 0;
                if (o == WidthHeightRatio.Original)
                {
                    (double w, double h, _, _, _) = Utils.Scale(ActualWidth, ActualHeight, Gm.InitWidth, Gm.InitHeight);
                    Gm.CWidth = (int)w;
                    Gm.CHeight = (int)h;
                    Scale = 1;
                }
                else if (o == WidthHeightRatio.D169)
                {
                    (double w, double h, _, _, _) = Utils.Scale(ActualWidth, ActualHeight, Convert.ToInt32(Gm.InitHeight / 9d * 16d), Gm.InitHeight);
                    Gm.CWidth = (int)w;
                    Gm.CHeight = (int)h;
                    Scale = 1;
                }
                else if (o == WidthHeightRatio.D11)
                {
                    // A square whose side is the larger initial dimension, e.g. 640x480 becomes
                    // 640x640 before fitting.
                    var side = Math.Max(Gm.InitHeight, Gm.InitWidth);
                    (double w, double h, _, _, _) = Utils.Scale(ActualWidth, ActualHeight, side, side);
                    Gm.CWidth = (int)w;
                    Gm.CHeight = (int)h;
                    Scale = 1;
                }
                else if (o == WidthHeightRatio.Round)
                {
                    (double w, double h, _, _, _) = Utils.Scale(ActualWidth, ActualHeight, Gm.InitWidth, Gm.InitHeight);
                    Gm.CWidth = (int)w;
                    Gm.CHeight = (int)h;
                    Scale = 1;
                    // Radius is half the smaller side, e.g. a 400x300 canvas gives Round 150.
                    Gm.Round = Math.Min(Gm.CWidth, Gm.CHeight) / 2;
                }
                // Every frame is re-zoomed to the new canvas size.
                foreach (var item in Gm.Items)
                {
                    item.ZoomAuto(Gm.CWidth, Gm.CHeight);
                }
                // Every overlay layer is moved back to (10,10) after the canvas changes.
                foreach (var layer in Gm.Layers)
                {
                    layer.X = 10;
                    layer.Y = 10;
                }
            });

            // Lists each system font under its zh-cn family name when the font has one, and under
            // its own family otherwise.
            foreach (var family in System.Windows.Media.Fonts.SystemFontFamilies)
            {
                if (family.FamilyNames.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("zh-cn"), out var name))
                {
                    FontFamilys.Add(new System.Windows.Media.FontFamily(name));
                }
                else
                {
                    FontFamilys.Add(family);
                }
            }
        }

        public List<System.Windows.Media.FontFamily> FontFamilys { get; }

        /// <summary>
        /// Index of the frame the preview timer shows. It wraps in TimerPreview_Tick and is reset
        /// by ReStartCmd.
        /// </summary>
        private int previewIndex;
        private double actualHeight;
        public double ActualHeight { get { return actualHeight; } set { SetProperty(ref actualHeight, value); } }

        private double actualWidth;
        public double ActualWidth { get { return actualWidth; } set { SetProperty(ref actualWidth, value); } }

        private double scale;

        /// <summary>
        /// InvertedScale is computed from Scale, so its change is raised here as well.
        /// </summary>
        public double Scale { get { return scale; } set { SetProperty(ref scale, value); RaisePropertyChanged("InvertedScale"); } }
        /// <summary>
        /// Recomputed on every read, e.g. Scale 0.5 gives 2.
        /// </summary>
        public double InvertedScale { get { return 1 / Scale; } }
        /// <summary>
        /// Frame delay in seconds, because TimerPreview_Tick turns an item's Delay into
        /// TimeSpan.FromSeconds.
        /// </summary>
        private double delay = 1;

        public double Delay { get { return delay; } set { SetProperty(ref delay, value); } }
        private WidthHeightRatio ratio;

        public WidthHeightRatio Ratio { get { return ratio; } set { SetProperty(ref ratio, value); } }
        /// <summary>
        /// -1 means no frame is selected.
        /// </summary>
        private int selectedIndex = -1;

        public int SelectedIndex { get { return selectedIndex; } set { SetProperty(ref selectedIndex, value); } }
        private GItem selectedItem;

        public GItem SelectedItem { get { return selectedItem; } set { SetProperty(ref selectedItem, value); } }
        private GModel gm;

        public GModel Gm { get { return gm; } set { SetProperty(ref gm, value); } }
        /// <summary>
        /// True once a first image has fixed the canvas. AddAsync recalculates it from the item
        /// count, and ReStartCmd clears it.
        /// </summary>
        private bool init;

        public bool Init { get { return init; } set { SetProperty(ref init, value); } }
        private bool loading;

        public bool Loading { get { return loading; } set { SetProperty(ref loading, value); } }
        private bool showTextSetting;

        public bool ShowTextSetting { get { return showTextSetting; } set { SetProperty(ref showTextSetting, value); } }
        private bool curLayerIsImg;

        public bool CurLayerIsImg { get { return curLayerIsImg; } set { SetProperty(ref curLayerIsImg, value); } }

        public ReactiveProperty<GLayer> SelectedLayer { get; }

        /// <summary>
        /// Drives the frame preview. AddAsync starts it, and deleting the last frame or restarting
        /// stops it and detaches its handler.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Delay last applied to the timer interval. It starts at 2, so with the default frame
        /// delay of 1 the first tick switches the interval from 2 ms to 1 s. The -1 and 0 set when
        /// stopping force the same reapplication on the next start.
        /// </summary>
        private double lastDelay = 2;
        private AsyncReactiveCommand<DragEventArgs> dropUploadCmd;
        public AsyncReactiveCommand<DragEventArgs> DropUploadCmd => dropUploadCmd ??= new AsyncReactiveCommand<DragEventArgs>().WithSubscribe(x => DropUploadAsync(x)).AddTo(Disposables);
        /// <summary>
        /// Keeps only dropped paths whose extension is png, jpg, jpeg or bmp, compared in lower
        /// case, so "A.JPG" passes and "a.gif" does not. A drop with no file list or no matching
        /// file does nothing.
        /// </summary>
        public async Task DropUploadAsync(DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null)
            {
                return;
            }
            if (files.Length == 0)
            {
                return;
            }

            var media = new[] { ".png", ".jpg", ".jpeg", ".bmp" };

            var imgs = files.Where(s => media.Contains(Path.GetExtension(s).ToLowerInvariant())).ToList();
            if (imgs.Count == 0)
            {
                return;
            }
            await AddAsync(imgs.ToArray());
        }

        private ReactiveCommand<DragEventArgs> dragEnterCmd;
        /// <summary>
        /// Shows the copy cursor for any file drop. Extensions are only checked later, in
        /// DropUploadAsync.
        /// </summary>
        public ReactiveCommand<DragEventArgs> DragEnterCmd => dragEnterCmd ??= new ReactiveCommand<DragEventArgs>().WithSubscribe((DragEventArgs e) =>
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }).AddTo(Disposables);
        private AsyncReactiveCommand openGifFileCmd;
        public AsyncReactiveCommand OpenGifFileCmd => openGifFileCmd ??= new AsyncReactiveCommand().WithSubscribe(OpenGifFileAsync).AddTo(Disposables);
        /// <summary>
        /// Lets the user pick several still images. Cancelling the dialog adds nothing.
        /// </summary>
        private async Task OpenGifFileAsync()
        {
            var ofd = new OpenFileDialog()
            {
                Multiselect = true,
                Filter = "Image|*.png;*.jpg;*.jpeg;*.bmp",
            };
            if (!ofd.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            await AddAsync(ofd.FileNames);
        }

        /// <summary>
        /// Numbers the frame copies 1.png, 2.png and so on. ReStartCmd does not reset it, and an
        /// existing file with the same name is deleted before it is reused.
        /// </summary>
        private int fileNumber = 1;
        /// <summary>
        /// Loads every file on a worker thread and saves a capped PNG copy, then wraps it in a
        /// GItem and appends it. Files that cannot be read or saved are logged and skipped without
        /// stopping the rest. The preview timer is started afterwards if it is not already running.
        /// </summary>
        private async Task AddAsync(string[] files)
        {
            Loading = true;
            // Based on the current item count, so after all frames have been deleted the next
            // image sets the canvas size again.
            Init = Gm.Items.Count > 0;
            if (!Directory.Exists(GModel.ProjectPath))
            {
                Directory.CreateDirectory(GModel.ProjectPath);
            }

            await Task.Factory.StartNew(() =>
            {
                foreach (var f in files)
                {
                    var dest = Path.Combine(GModel.ProjectPath, $"{fileNumber++}.png");
                    if (File.Exists(dest))
                    {
                        File.Delete(dest);
                    }
                    Bitmap loaded;
                    try
                    {
                        loaded = new Bitmap(f);
                    }
                    catch (Exception ex)
                    {
                        //读不了的图片跳过，不影响后面的文件
                        LogUtil.Error(f);
                        LogUtil.Error(ex.ToString());
                        continue;
                    }
                    // Takes ownership of the loaded bitmap so it is disposed at the end of each
                    // iteration, including on continue.
                    using var bitmap = loaded;
                    ExifRotate(bitmap);
                    int w, h;
                    // Caps the long side at 1280 and keeps the aspect, e.g. 4000x3000 becomes
                    // 1280x960 and 1000x2000 becomes 640x1280. Smaller images are saved at their
                    // own size.
                    if (Math.Max(bitmap.Width, bitmap.Height) > 1280)
                    {
                        if (bitmap.Width > bitmap.Height)
                        {
                            w = 1280;
                            h = Convert.ToInt32(w * bitmap.Height / Convert.ToSingle(bitmap.Width));
                        }
                        else
                        {
                            h = 1280;
                            w = Convert.ToInt32(h * bitmap.Width / Convert.ToSingle(bitmap.Height));
                        }
                        using var resized = new Bitmap(bitmap, w, h);
                        try
                        {
                            resized.Save(dest, ImageFormat.Png);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Error(ex.ToString());
                            continue;
                        }
                    }
                    else
                    {
                        w = bitmap.Width;
                        h = bitmap.Height;
                        try
                        {
                            bitmap.Save(dest, ImageFormat.Png);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Error(dest);
                            LogUtil.Error(ex.ToString());
                            continue;
                        }
                    }

                    GItem item;
                    // The first frame records its capped pixel size for the 1280 export. It is
                    // then fitted into the view, and that fitted size becomes both the initial and
                    // the current canvas size, with the frame filling the canvas at (0,0).
                    if (!Init)
                    {
                        sourceWidth = w; sourceHeight = h;
                        (double dw, double dh, double x, double y, _) = Utils.Scale(ActualWidth, ActualHeight, w, h);
                        w = (int)dw;
                        h = (int)dh;

                        Gm.InitWidth = w;
                        Gm.InitHeight = h;
                        Gm.CWidth = w;
                        Gm.CHeight = h;
                        Scale = 1;


                        Init = true;
                        item = new GItem() { FileName = dest, OW = w, W = w, OH = h, H = h, Delay = Delay, X = 0, Y = 0 };
                    }
                    else
                    {
                        (double cw, double ch, double x, double y, _) = Utils.Scale(Gm.InitWidth, Gm.InitHeight, w, h);
                        item = new GItem() { FileName = dest, OW = w, OH = h, W = (int)cw, H = (int)ch, Delay = Delay, X = (int)x, Y = (int)y };
                    }

                    // The add runs on the UI dispatcher. Invoke blocks the worker until the add is
                    // done, so frames arrive in file order.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        Gm.Items.Add(item);
                    });
                }
            });
            Loading = false;
            // The handler is attached only when the timer is not running, and it is detached
            // whenever the timer stops, so it is never subscribed twice. The 2 ms first interval
            // shows a frame almost at once, and the tick then sets the real delay.
            if (!dispatcherTimer.IsEnabled)
            {
                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(2);
                dispatcherTimer.Tick += TimerPreview_Tick;
                dispatcherTimer.Start();
            }
        }


        /// <summary>
        /// 按Exif的角度旋转图片
        /// </summary>
        /// <param name="img"></param>
        public static void ExifRotate(System.Drawing.Image img)
        {
            // 0x0112 is the standard EXIF Orientation tag. Images without it are left untouched.
            var orientationTagId = 0x0112;

            if (!img.PropertyIdList.Contains(orientationTagId))
                return;
            // Reads the first two bytes of the tag value as an unsigned 16-bit number in machine
            // byte order.
            var orientation = (int)BitConverter.ToUInt16(img.GetPropertyItem(orientationTagId).Value, 0);

            RotateFlipType flipType = RotateFlipType.RotateNoneFlipNone;

            // Maps the EXIF orientation values: 3 and 4 turn 180°, 5 and 6 turn 90°, and 7 and 8
            // turn 270°. Values 2, 4, 5 and 7 also mirror, so 5 becomes Rotate90FlipX and 2
            // becomes a mirror only. Other values leave the pixels as they are.
            if (orientation == 1)
                return;
            else if (orientation == 3 || orientation == 4)
                flipType = RotateFlipType.Rotate180FlipNone;
            else if (orientation == 5 || orientation == 6)
                flipType = RotateFlipType.Rotate90FlipNone;
            else if (orientation == 7 || orientation == 8)
                flipType = RotateFlipType.Rotate270FlipNone;

            if (orientation == 2 || orientation == 4 || orientation == 5 || orientation == 7)
                flipType |= RotateFlipType.RotateNoneFlipX;

            if (flipType != RotateFlipType.RotateNoneFlipNone)
                img.RotateFlip(flipType);

            // Removed after the pixels are turned, so the saved image no longer carries an
            // orientation.
            img.RemovePropertyItem(orientationTagId);
        }

        /// <summary>
        /// Stores the view size. Once a canvas exists, it refits the canvas to the view from
        /// InitWidth and InitHeight and keeps the scale factor Utils.Scale reports. In round mode
        /// the radius is recomputed from the new size.
        /// </summary>
        public void SetCWH(double w, double h)
        {
            this.ActualWidth = w;
            this.ActualHeight = h;
            if (Init)
            {
                (double w1, double h1, _, _, double scale) = Utils.Scale(ActualWidth, ActualHeight, Gm.InitWidth, Gm.InitHeight);
                this.Scale = scale;
                Gm.CWidth = (int)w1;
                Gm.CHeight = (int)h1;
                if (Gm.Round > 0)
                {
                    Gm.Round = Math.Min(Gm.CWidth, Gm.CHeight) / 2;
                }
            }
        }

        /// <summary>
        /// Serializes layer deletion, frame deletion and preview ticks.
        /// </summary>
        private readonly object _lock = new object();

        private ReactiveCommand cancelSelectLayerCmd;
        /// <summary>
        /// Deselects every layer and replaces SelectedLayer with a fresh template from initGLayer.
        /// </summary>
        public ReactiveCommand CancelSelectLayerCmd => cancelSelectLayerCmd ??= new ReactiveCommand().WithSubscribe(() =>
        {
            foreach (var item in Gm.Layers)
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
            }
            SelectedLayer.Value = initGLayer();
        }).AddTo(Disposables);

        private ReactiveCommand addTextCmd;
        /// <summary>
        /// Copies the text style from whatever SelectedLayer holds, so settings edited on the
        /// template carry over. A fixed 150x30 box is centred, e.g. a 400x300 canvas gives X 125
        /// and Y 135.
        /// </summary>
        public ReactiveCommand AddTextCmd => addTextCmd ??= new ReactiveCommand().WithSubscribe(() =>
        {
            var w = 150;
            var h = 30;
            var layer = new GLayer
            {
                Id = Guid.NewGuid().ToString(),
                IsImg = false,
                Text = SelectedLayer.Value.Text,
                FontFamily = SelectedLayer.Value.FontFamily,
                FontSize = SelectedLayer.Value.FontSize,
                FontWeight = SelectedLayer.Value.FontWeight,
                Color = SelectedLayer.Value.Color,
                W = w,
                H = h,
                X = (Gm.CWidth - w) / 2,
                Y = (Gm.CHeight - h) / 2
            };
            Gm.Layers.Add(layer);
            SelectedLayer.Value = layer;
        }).AddTo(Disposables);
        private ReactiveCommand addLogoCmd;
        /// <summary>
        /// Copies the chosen image into the project folder under a new GUID name. It is fitted into
        /// a box of 10% of the canvas, capped at 70 px, so a 400x300 canvas gives a 40x30 box, and
        /// the logo is centred. The layer is marked IsVip, which StartGenerateCmd checks for users
        /// without VIP.
        /// </summary>
        public ReactiveCommand AddLogoCmd => addLogoCmd ??= new ReactiveCommand().WithSubscribe(() =>
        {
            var ofd = new OpenFileDialog()
            {
                Multiselect = false,
                Filter = "image|*.png;*.jpg;*.jpeg;*.bmp"
            };
            if (!ofd.ShowDialog().GetValueOrDefault())
            {
                return;
            }

            var file = Path.Combine(GModel.ProjectPath, $"{Guid.NewGuid()}.png");

            using var img = new Bitmap(ofd.FileName);
            img.Save(file);

            (double sw, double sh, _, _, _) = Utils.Scale(Math.Min(Gm.CWidth * 0.1, 70), Math.Min(Gm.CHeight * 0.1, 70), img.Width, img.Height);
            var layer = new GLayer
            {
                Id = Guid.NewGuid().ToString(),
                IsImg = true,
                Logo = file,
                W = sw,
                H = sh,
                X = (Gm.CWidth - sw) / 2,
                Y = (Gm.CHeight - sh) / 2,
                FontSize = 24,
                FontWeight = FontWeights.Bold,
                FontFamily = new System.Windows.Media.FontFamily("宋体"),
                Color = System.Windows.Media.Colors.OrangeRed,
                IsVip = true
            };
            SelectedLayer.Value = layer;
            Gm.Layers.Add(layer);
        }).AddTo(Disposables);
        private ReactiveCommand<string> deletLayerCmd;
        /// <summary>
        /// Removes the layer with the given Id, then resets the selection to a fresh template.
        /// Exceptions are swallowed.
        /// </summary>
        public ReactiveCommand<string> DeletLayerCmd => deletLayerCmd ??= new ReactiveCommand<string>().WithSubscribe(x =>
        {
            lock (_lock)
            {
                try
                {
                    var item = Gm.Layers.FirstOrDefault(o => o.Id == x);
                    Gm.Layers.Remove(item);
                    SelectedLayer.Value = initGLayer();
                }
                catch
                {

                }
            }
        }).AddTo(Disposables);
        private ReactiveCommand<GItem> deletItemCmd;
        /// <summary>
        /// When the last frame goes, it stops the preview, detaches the tick handler, clears
        /// SelectedItem and sets lastDelay to -1 so the next start reapplies the interval.
        /// Exceptions are swallowed.
        /// </summary>
        public ReactiveCommand<GItem> DeletItemCmd => deletItemCmd ??= new ReactiveCommand<GItem>().WithSubscribe(x =>
        {
            lock (_lock)
            {
                try
                {
                    if (Gm.Items.Count == 1)
                    {
                        dispatcherTimer.Stop();
                        dispatcherTimer.Tick -= TimerPreview_Tick;
                        SelectedItem = null;
                        lastDelay = -1;
                    }
                    Gm.Items.Remove(x);
                }
                catch
                {

                }
            }
        }).AddTo(Disposables);

        private ReactiveCommand<GItem> rotateCmd;
        public ReactiveCommand<GItem> RotateCmd => rotateCmd ??= new ReactiveCommand<GItem>().WithSubscribe(x =>
        {
            // Reads the whole file into memory first, so the bitmap does not hold the file while
            // it is saved back to the same path.
            using var img = new Bitmap(new MemoryStream(File.ReadAllBytes(x.FileName)));
            img.RotateFlip(RotateFlipType.Rotate90FlipNone);
            img.Save(x.FileName);
            // Takes the pixel size from the turned image, so a 90° turn swaps OW and OH. The frame
            // is then re-zoomed and FileName is raised so bound views refresh.
            x.OW = img.Width;
            x.OH = img.Height;
            x.ZoomAuto(Gm.InitWidth, Gm.InitHeight);
            x.RaiseProperty(nameof(GItem.FileName));
        }).AddTo(Disposables);
        private ReactiveCommand<GItem> copyCmd;
        /// <summary>
        /// Duplicates the frame file under a GUID name. The copy takes the current global Delay
        /// rather than the source frame's delay, and it is inserted at the source's index, ahead of
        /// the source.
        /// </summary>
        public ReactiveCommand<GItem> CopyCmd => copyCmd ??= new ReactiveCommand<GItem>().WithSubscribe(x =>
        {
            var dest = Path.Combine(GModel.ProjectPath, $"{Guid.NewGuid()}.png");
            File.Copy(x.FileName, dest);
            var item = new GItem() { FileName = dest, OW = x.OW, W = x.W, OH = x.OH, H = x.H, Delay = Delay, X = x.X, Y = x.Y };
            var index = Gm.Items.IndexOf(x);
            Gm.Items.Insert(index, item);
        }).AddTo(Disposables);
        private AsyncReactiveCommand<string> reStartCmd;
        /// <summary>
        /// Any argument other than "no" first asks for confirmation and goes on only when
        /// DialogResult is true. Then the preview stops, the model is replaced and all session
        /// state is reset.
        /// </summary>
        public AsyncReactiveCommand<string> ReStartCmd => reStartCmd ??= new AsyncReactiveCommand<string>().WithSubscribe(async x =>
        {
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
                if (!vvm.DialogResult.GetValueOrDefault())
                {
                    return;
                }
            }
            dispatcherTimer.Stop();
            dispatcherTimer.Tick -= TimerPreview_Tick;
            Init = false;
            SelectedItem = null;
            Gm = new GModel();
            // Set after Init is cleared, so the Ratio reaction returns without refitting anything.
            Ratio = WidthHeightRatio.Original;
            SelectedLayer.Value = initGLayer();
            previewIndex = 0;
            lastDelay = 0;
        }).AddTo(Disposables);

        private AsyncReactiveCommand startGenerateCmd;
        /// <summary>
        /// Without VIP, any layer marked IsVip or carrying effects sends the user to VipCmd
        /// instead. Otherwise the flow shows the save-settings dialog, then the result dialog whose
        /// RunAction exports, and after success it restarts without confirmation.
        /// </summary>
        public AsyncReactiveCommand StartGenerateCmd => startGenerateCmd ??= new AsyncReactiveCommand().WithSubscribe(async () =>
        {
            if (!UserConfig.Instance.IsVip)
            {
                if (Gm.Layers.Any(o => o.IsVip || o.Effects != Model.Effects.None))
                {
                    App.AppVm.VipCmd.Execute();
                    return;
                }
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

            // The suggested name comes from Utils.GetName applied to "Gifify.gif" in the default
            // output folder, and only the file-name part is kept.
            vm.FileName.Value = Path.GetFileName(Utils.GetName(Path.Combine(vm.Outdir.Value, "Gifify.gif")));
            dialog.Content = new Views.SaveSettingView { DataContext = vm };
            await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
            await dialog.WaitUntilUnloadedAsync();
            if (!vm.DialogResult.GetValueOrDefault())
            {
                return;
            }

            var rvm = new ResultViewModel();
            // The same dialog object is reused, with its content replaced by the result view.
            rvm.CloseAction = async () =>
            {
                await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
            };
            rvm.FileName = vm.FileName.Value;
            rvm.Outdir = vm.Outdir.Value;
            rvm.RunAction = () =>
            {
                // Dividing by Scale turns the displayed canvas size back to export size, e.g. a
                // CWidth of 600 at Scale 0.5 gives 1200. Items and layers are cloned so the export
                // works on a snapshot.
                var option = new GMOption()
                {
                    BgColor = Gm.BgColor,
                    Width = Convert.ToInt32(Gm.CWidth / Scale),
                    Height = Convert.ToInt32(Gm.CHeight / Scale),
                };
                foreach (var item in Gm.Items)
                {
                    option.Items.Add((GItem)item.Clone());
                }
                foreach (var item in Gm.Layers)
                {
                    option.Layers.Add((GLayer)item.Clone());
                }
                var filename = Path.Combine(vm.Outdir.Value, vm.FileName.Value);
                // Appends ".gif" unless the name already ends with it, in any case. An existing
                // file is deleted, and a missing folder is created.
                if (!filename.ToLower().EndsWith(".gif"))
                {
                    filename += ".gif";
                }
                var fi = new FileInfo(filename);
                if (fi.Exists)
                {
                    fi.Delete();
                }
                else if (!fi.Directory.Exists)
                {
                    fi.Directory.Create();
                }
                // The Huazhi index picks the quality and the Chicun index picks the largest output
                // side.
                var quality = new int[] { 60, 80, 100 }[vm.Huazhi];
                var maxS = new int[] { 240, 360, 450, 480, 750, 790, 1280 }[vm.Chicun];
                // For the 1280 choice, the size starts from the first image's capped pixel size
                // instead of the canvas. After ComputeOutputSize, Zoom becomes source height over
                // canvas height, e.g. 960 / 480 = 2.
                if (maxS == 1280)
                {
                    option.Width = sourceWidth;
                    option.Height = sourceHeight;
                }
                option.ComputeOutputSize(this.Ratio, maxS);

                if (maxS == 1280)
                {
                    option.Zoom = Convert.ToSingle(sourceHeight) / gm.CHeight;
                }
                var gu = new ImgUtil();
                gu.Generate(option, filename, quality, Config.Instance.TempDir);

                // Each export is logged to data.db in a Gifify folder under Documents.
                var f = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify");
                string dbFileName = Path.Combine(f, "data.db");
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
                // The unique index on CreateTime means a second record with an identical
                // CreateTime would be rejected on insert.
                col.EnsureIndex(x => x.CreateTime, true);
                col.Insert(h);
            };
            dialog.Content = new Views.ResultView { DataContext = rvm };
            await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
            await dialog.WaitUntilUnloadedAsync();
            if (rvm.DialogResult.GetValueOrDefault())
            {
                ReStartCmd.Execute("no");
            }

        }).AddTo(Disposables);

        /// <summary>
        /// Advances to the next frame and wraps, e.g. with 3 frames index 2 goes back to 0. When
        /// that frame's delay differs from the one last applied, the interval is reset to it. An
        /// empty item list makes the indexing throw, and the catch ignores it.
        /// </summary>
        private void TimerPreview_Tick(object sender, EventArgs e)
        {
            lock (_lock)
            {
                try
                {
                    previewIndex++;
                    if (previewIndex >= Gm.Items.Count)
                    {
                        previewIndex = 0;
                    }
                    SelectedItem = Gm.Items[previewIndex];
                    if (lastDelay != SelectedItem.Delay)
                    {
                        lastDelay = SelectedItem.Delay;
                        dispatcherTimer.Tick -= TimerPreview_Tick;
                        dispatcherTimer.Interval = TimeSpan.FromSeconds(SelectedItem.Delay);
                        dispatcherTimer.Tick += TimerPreview_Tick;
                    }
                    // A full garbage collection is forced on every tick.
                    GC.Collect();
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Pixel size of the first image after the 1280 cap, set in AddAsync and used only by the
        /// 1280 export.
        /// </summary>
        private int sourceWidth;
        private int sourceHeight;

        /// <summary>
        /// Builds the default text style: 24 pt bold 宋体 in OrangeRed. It also serves as the
        /// "nothing selected" value of SelectedLayer.
        /// </summary>
        private GLayer initGLayer()
        {
            var c = new GLayer();
            c.FontSize = 24;
            c.FontWeight = FontWeights.Bold;
            c.FontFamily = new System.Windows.Media.FontFamily("宋体");
            c.Color = System.Windows.Media.Colors.OrangeRed;
            return c;
        }
    }
}
