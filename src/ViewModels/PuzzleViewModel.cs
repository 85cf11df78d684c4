/*
 * Backs the image-collage screen. Pictures dropped on the view or picked in a file dialog are
 * written into the slots of the selected layout, the canvas size follows the chosen width/height
 * ratio, and the generate command walks through a save-settings dialog and then a result dialog.
 * That result dialog's run action renders the GIF with PzUtil and records it in a LiteDB history.
 * SelectedItem, layoutType, Pm and Init are shared by the subscriptions and commands. AddAsync
 * sets Init, which is what lets ratio changes resize the canvas, and ReStartCmd clears Init and
 * every file name again.
 */
using GifClient.Controls;
using GifClient.Model;
using GifClient.Util;
using GifClient.Views;
using LiteDB;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace GifClient.ViewModels
{
    public class PuzzleViewModel: ViewModelBase
    {
        private IDialogCoordinator _dialogCoordinator;
        public IDialogCoordinator DialogCoordinator
        {
            get { return _dialogCoordinator; }
            set { _dialogCoordinator = value; }
        }

        /// <summary>
        /// Border width passed unchanged to PzUtil.Generate; starts at 8.
        /// </summary>
        public ReactivePropertySlim<int>
            Border { get; } = new ReactivePropertySlim<int>(8);

        /// <summary>
        /// Border color as a hex string handed to PzUtil.Generate; starts as white.
        /// </summary>
        public ReactivePropertySlim<string>
            BorderColor { get; } = new ReactivePropertySlim<string>("#FFFFFF");
        private object _lock = new object();
        /// <summary>
        /// LayoutType of the previously selected layout, so the SelectedItem subscription can find
        /// the old layout and carry its slots over; empty until the first selection is pushed.
        /// </summary>
        private string layoutType = "";
        public ReactiveProperty<Thickness>
            Radius { get; }

        public ReactiveProperty<SolidColorBrush>
            BorderBrush { get; }



        private double scale;
        public double Scale
        {
            get { return scale; }
            // InvertedScale is computed from Scale, so its change notification has to be raised
            // here by hand.
            set {
                SetProperty(ref scale, value);
                RaisePropertyChanged(nameof(InvertedScale));
            }
        }
        /// <summary>
        /// The field starts at 0, so before any assignment this yields positive infinity.
        /// </summary>
        public double InvertedScale => 1 / Scale;
        private PuzzleModel pm;
        public PuzzleModel Pm
        {
            get { return pm; }
            set { SetProperty(ref pm, value); }
        }

        private bool isReady = false;
        public bool IsReady
        {
            get { return isReady; }
            set { SetProperty(ref isReady, value); }
        }

        private WidthHeightRatio ratio = WidthHeightRatio.D11;
        public WidthHeightRatio Ratio
        {
            get { return ratio; }
            set { SetProperty(ref ratio, value); }
        }
       

        private PuzzleItem selectedItem;
        public PuzzleItem SelectedItem
        {
            get { return selectedItem; }
            set { SetProperty(ref selectedItem, value); }
        }

        /// <summary>
        /// Stays false until images are added; while false the Ratio subscription ignores changes,
        /// and ReStartCmd sets it back to false.
        /// </summary>
        private bool init=false;
        public bool Init
        {
            get { return init; }
            set { SetProperty(ref init, value); }
        }
        private bool loading=false;
        public bool Loading
        {
            get { return loading; }
            set { SetProperty(ref loading, value); }
        }
        public PuzzleViewModel(IDialogCoordinator dialogCoordinator)
        {
            _dialogCoordinator = dialogCoordinator;
            

            Pm = new PuzzleModel();
            // Pm.Items must hold at least one layout; the subscription below receives this value
            // at once and, with layoutType still empty, only records its type.
            SelectedItem = Pm.Items[0];

           

            this.ObserveProperty(x => x.SelectedItem, true)
                .Subscribe(x =>
            {
                if (x == null) return;
                // Skipped on the very first push, when no earlier layout exists to copy from.
                if (!string.IsNullOrEmpty(layoutType))
                {
                    var oldItem = Pm.Items.FirstOrDefault(o => o.LayoutType == layoutType);
                    List<PzLayItem> lists = GetItems(oldItem);
                    // Moves the old layout's filled slots into the newly selected one, in order,
                    // before layoutType is switched to the new type.
                    SetItems(lists);
                }
                layoutType = x.LayoutType;
            });

            // Recomputes the canvas from InitWidth/InitHeight. For D169 with InitHeight 900, w is
            // 100, giving 1600x900. For D916 with InitWidth 900, h is 100, giving 900x1600. Every
            // branch resets Scale to 1.
            this.ObserveProperty(o => o.Ratio,true)
                .Subscribe(o =>
                {
                    if (!Init) return;
                    if (o == WidthHeightRatio.D11)
                    {
                        Pm.CWidth = Pm.InitWidth;
                        Pm.CHeight = Pm.InitHeight;
                        Scale = 1;
                    }
                    else if (o == WidthHeightRatio.D169)
                    { 
                        double w = Pm.InitHeight/9d;
                        Pm.CWidth = Convert.ToInt32(w*16);
                        Pm.CHeight = Convert.ToInt32(w*9);
                        Scale = 1;
                    }
                    else if(o == WidthHeightRatio.D916)
                    {
                        double h = Pm.InitWidth/9d;
                        Pm.CWidth = Convert.ToInt32(h * 9);
                        Pm.CHeight = Convert.ToInt32(h * 16);
                        Scale = 1;
                    }
                });

            // The command can run only while IsReady is true, and the async command is also
            // disabled while StartGenerate is still running.
            StartGenerateCmd = this.ObserveProperty(o => o.IsReady, true)
                .ToAsyncReactiveCommand()
                .WithSubscribe(StartGenerate)
                .AddTo(Disposables);
        }

        /// <summary>
        /// Collects the non-null slots Item0..Item8 in slot order, so the result holds zero to nine
        /// entries; callers set FileName through these entries.
        /// </summary>
        private List<PzLayItem> GetItems(PuzzleItem puzzleItem)
        {
            List<PzLayItem> lists = new List<PzLayItem>();
            if (puzzleItem.Item0 != null) lists.Add(puzzleItem.Item0);
            if (puzzleItem.Item1 != null) lists.Add(puzzleItem.Item1);
            if (puzzleItem.Item2 != null) lists.Add(puzzleItem.Item2);
            if (puzzleItem.Item3 != null) lists.Add(puzzleItem.Item3);
            if (puzzleItem.Item4 != null) lists.Add(puzzleItem.Item4);
            if (puzzleItem.Item5 != null) lists.Add(puzzleItem.Item5);
            if (puzzleItem.Item6 != null) lists.Add(puzzleItem.Item6);
            if (puzzleItem.Item7 != null) lists.Add(puzzleItem.Item7);
            if (puzzleItem.Item8 != null) lists.Add(puzzleItem.Item8);
            return lists;
        }

        /// <summary>
        /// Copies the non-Empty entries into the selected layout's slots in order. For example,
        /// four entries with two of them Empty replace only Item0 and Item1, and the later slots
        /// keep what they had.
        /// </summary>
        private void SetItems(List<PzLayItem> lists)
        {
            if (SelectedItem != null)
            {
                List<PzLayItem> items = lists.Where(o => !o.Empty).ToList();
                if (items.Count >= 1) selectedItem.Item0 = items[0];
                if (items.Count >= 2) selectedItem.Item1 = items[1];
                if (items.Count >= 3) selectedItem.Item2 = items[2];
                if (items.Count >= 4) selectedItem.Item3 = items[3];
                if (items.Count >= 5) selectedItem.Item4 = items[4];
                if (items.Count >= 6) selectedItem.Item5 = items[5];
                if (items.Count >= 7) selectedItem.Item6 = items[6];
                if (items.Count >= 8) selectedItem.Item7 = items[7];
                if (items.Count >= 9) selectedItem.Item8 = items[8];
            }


        }

        private AsyncReactiveCommand<DragEventArgs> dropUploadCmd;
        public AsyncReactiveCommand<DragEventArgs> DropUploadCmd
        {
            get
            {
                return dropUploadCmd ??= new AsyncReactiveCommand<DragEventArgs>()
                    .WithSubscribe(x => DropUploadAsync(x))
                    .AddTo(Disposables);
            }
        }

        /// <summary>
        /// Accepts only file drops and keeps files whose extension, lowercased, is one of the five
        /// image types; "a.PNG" passes as ".png". When nothing is left, no loading happens.
        /// </summary>
        public async Task DropUploadAsync(DragEventArgs e)
        {
            var fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (fileNames == null) {return; }
            if (fileNames.Length == 0) { return; }
            var media = new string[] { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };
            var oFiles = fileNames.
                        Where(s => media.Contains(Path.GetExtension(s).ToLowerInvariant())).ToList();
            if (oFiles.Count == 0)
            { return; }
            await AddAsync(oFiles.ToArray());
        }


        private ReactiveCommand<DragEventArgs> dragEnterCmd;
        public ReactiveCommand<DragEventArgs> DragEnterCmd
        {
            get
            {
                return dragEnterCmd ??= new ReactiveCommand<DragEventArgs>()
                    .WithSubscribe(e =>
                    {
                        // Offers Copy only when the drag carries files, so other drag data is
                        // refused.
                        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop)
                                    ? DragDropEffects.Copy
                                    : DragDropEffects.None;
                    })
                    .AddTo(Disposables);
            }
        }

        private AsyncReactiveCommand openGifFileCmd;
        public AsyncReactiveCommand OpenGifFileCmd
        {
            get
            {
                return openGifFileCmd ??= new AsyncReactiveCommand()
                    .WithSubscribe(OpenGifFileAsync)
                    .AddTo(Disposables);
            }
        }
        private async Task OpenGifFileAsync()
        {
            OpenFileDialog open = new OpenFileDialog()
            {
                Multiselect = true,
                Filter = "image|*.png;*.jpg;*.jpeg;*.bmp;*.gif",
            };
            var result = open.ShowDialog();
            // ShowDialog returns a nullable bool; both false and null count as cancel.
            if (result != true) return;
            await AddAsync(open.FileNames);
        }

        /// <summary>
        /// Fills the current layout's slots with up to nine files, then picks a layout sized to the
        /// file count; that selection change carries the filled slots over through the SelectedItem
        /// subscription.
        /// </summary>
        private async Task AddAsync(string[] files)
        {

            // Loading brackets the background work and is cleared after the await; Init set here
            // enables the Ratio subscription.
            Loading = true;
            Init = true;
            if (!Directory.Exists(GModel.ProjectPath)) Directory.CreateDirectory(GModel.ProjectPath);
            List<PzLayItem> lists = GetItems(SelectedItem);
            await Task.Factory.StartNew(() => {
                // Files beyond the ninth are ignored; file i goes into the i-th non-null slot
                // returned by GetItems.
                for (int i = 0; i < Math.Min(files.Length,9); i++) 
                {
                    lists[i].FileName = files[i];
                    Scale = 1;
                }

                // SelectedItem is changed on the UI thread because this lambda runs on a worker
                // thread.
                App.Current.Dispatcher.Invoke(()=> {
                    
                    // Picks the layout by count: 1–2 files use Items[0], 3 use Items[2], 4 use
                    // Items[6], 5–6 use Items[12], and 7 or more use Items[13].
                    if (files.Length < 3)
                    {
                        SelectedItem = Pm.Items[0];
                    }
                    else if (files.Length == 3) 
                    { 
                        SelectedItem = Pm.Items[2];
                    }
                    else if (files.Length == 4)
                    {
                        SelectedItem = Pm.Items[6];
                    }
                    else if (files.Length <= 6)
                    { 
                        SelectedItem = Pm.Items[12];
                    }
                    else
                    {
                        SelectedItem = Pm.Items[13];
                    }
                });
            });
            Loading = false;
        }

        private AsyncReactiveCommand<string> reStartCmd;
        public AsyncReactiveCommand<string> ReStartCmd
        {
            get
            {
                return reStartCmd ??= new AsyncReactiveCommand<string>()
                    .WithSubscribe(async x=> {
                        // Passing "no" skips the confirmation; any other parameter asks first and
                        // resets only if the message dialog returns true.
                        if (x != "no")
                        {
                            CustomDialog dialog = new CustomDialog()
                            {
                                DialogContentMargin = new GridLength(0),
                                Background = Brushes.Transparent,
                            };
                            MsgViewModel vvm = new MsgViewModel()
                            {
                                Text = LanguageManager.CurrentLanguage["ExportLoadingTip"] as string,
                                ButtonText1Show = true,
                                ButtonText2Show = true,
                                ButtonText1 = LanguageManager.CurrentLanguage["MsgButtonText1"] as string,
                                ButtonText2 = LanguageManager.CurrentLanguage["MsgButtonText2"] as string,
                                CloseAction = async () => {
                                    await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
                                }
                            };
                            dialog.Content = new MsgView
                            {
                                DataContext = vvm
                            };
                            await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
                            // Waiting for unload makes DialogResult final before it is read.
                            await dialog.WaitUntilUnloadedAsync();
                            if (!vvm.DialogResult.GetValueOrDefault()) return;
                        }
                       
                        Init = false;
                        // Clears the file name in every slot of every layout, not just the
                        // selected one, then returns to the first layout.
                        foreach (var item in Pm.Items) GetItems(item).ForEach(o => o.FileName = null);
                        SelectedItem = Pm.Items[0];
                       
                    })
                    .AddTo(Disposables);
            }
        }
        public AsyncReactiveCommand StartGenerateCmd { get; }
        private async Task StartGenerate()
        {

            // LayoutType must parse as an integer. Layout indexes of 6 and above are reserved for
            // VIP users; others get the VIP command instead of a dialog.
            int layoutIndex = Convert.ToInt32(SelectedItem.LayoutType);
            if (!UserConfig.Instance.IsVip)
            {
                if (layoutIndex >= 6)
                {
                    App.AppVm.VipCmd.Execute();
                    return;
                }
            }

            CustomDialog dialog = new CustomDialog()
            {
                DialogContentMargin = new GridLength(0),
                Background = Brushes.Transparent,
            };
            SaveSettingViewModel vm = new SaveSettingViewModel()
            {
                CloseAction = async () => {
                    await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
                }
            };
            vm.ChicunShow = Visibility.Visible;
            // Removes the last output-size choice before the dialog shows, so it cannot be picked
            // on this screen.
            vm.Chicuns.RemoveAt(vm.Chicuns.Count - 1);
            vm.HuazhiShow = Visibility.Visible;
            // Utils.GetName is given the output folder plus the default name, and only its
            // file-name part is shown as the proposed name.
            vm.FileName.Value = Path.GetFileName(Utils.GetName(Path.Combine(vm.Outdir.Value, "Gifify.gif")));
            dialog.Content = new SaveSettingView()
            {
                DataContext = vm
            };
            await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
            await dialog.WaitUntilUnloadedAsync();
            // Stops unless the save dialog was confirmed; null counts as cancel.
            if (!vm.DialogResult.GetValueOrDefault()) return;
            // The same CustomDialog is reused, with its content swapped to the result view.
            ResultViewModel rvm = new ResultViewModel();
            rvm.CloseAction = async () => {
                await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
            };
            rvm.FileName = vm.FileName.Value;
            rvm.Outdir = vm.Outdir.Value;
            // Runs on a worker thread inside ResultViewModel. It reads the layout, slots, border
            // and canvas size when the action starts rather than when the dialog was confirmed.
            rvm.RunAction = () => {
                var layType = SelectedItem.LayoutType;
                List<PzLayItem> lists = GetItems(SelectedItem);
                int border = Border.Value;
                string color = BorderColor.Value;
                int width = Pm.CWidth;
                int height = Pm.CHeight;

                var opath = Path.Combine(vm.Outdir.Value, vm.FileName.Value);

                // The extension check ignores case, so ".GIF" is kept as is.
                if (!opath.ToLower().EndsWith(".gif")) opath += ".gif";
                FileInfo fileInfo = new FileInfo(opath);
                if (fileInfo.Exists) 
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch 
                    {
                        // When the existing file cannot be deleted, a name from Utils.GetName is
                        // used instead and written back to the settings model, so the history and
                        // the result dialog refer to it.
                        vm.FileName.Value = Path.GetFileName(Utils.GetName(Path.Combine(vm.Outdir.Value, vm.FileName.Value)));
                        opath = Path.Combine(vm.Outdir.Value, vm.FileName.Value);
                    }
                }
                else if (!fileInfo.Directory.Exists) 
                {
                    fileInfo.Directory.Create();
                }
                int[] qualities = { 60, 80, 100 };
                // Huazhi indexes the three quality levels and Chicun the seven sizes; values
                // outside those ranges throw.
                int quality = qualities[vm.Huazhi];
                int[] sizes = { 240, 360, 450, 480, 750, 790, 1280 };
                int outSize = sizes[vm.Chicun];
                float scale = 1f;
                // The output size is scaled against the canvas height for D11 and D916 and against
                // the width for D169. For example, size 480 with CHeight 960 gives scale 0.5.
                if (Ratio == WidthHeightRatio.D11)
                {
                    scale = outSize / Convert.ToSingle(Pm.CHeight);
                }
                else if (Ratio == WidthHeightRatio.D169)
                {
                    scale = outSize / Convert.ToSingle(Pm.CWidth);
                }
                else
                {
                    scale = outSize / Convert.ToSingle(Pm.CHeight);
                }

                PzUtil pz = new PzUtil(opath, quality,Config.Instance.TempDir);
                pz.Generate(width, height, layType, lists,border, color, scale);
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify");
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                // History lives in a Gifify folder under My Documents; the database is disposed at
                // the end of this lambda.
                using var db = new LiteDatabase(Path.Combine(path,"data.db"));
                var col = db.GetCollection<History>("History");
                History his = new History()
                {
                    Name = Path.GetFileNameWithoutExtension(opath),
                    Img = opath,
                    CreateTime = DateTime.Now,
                    FileSize = new FileInfo(opath).Length,
                    Size = $"{width}x{height}"
                };

                // The index on CreateTime is unique, so two inserts with the same timestamp would
                // collide.
                col.EnsureIndex(x => x.CreateTime, true);
                col.Insert(his);
            };
            dialog.Content = new ResultView()
            {
                DataContext = rvm
            };
            await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
            await dialog.WaitUntilUnloadedAsync();
            // True comes from the result dialog's new-project button, which resets the screen
            // without the confirmation prompt.
            if (rvm.DialogResult.GetValueOrDefault())
            {
                ReStartCmd.Execute("no");
            }
        }

        private GLayer initGLayer()
        { 
            return new GLayer() 
            {
                FontSize = 24, 
                FontWeight = FontWeights.Bold, 
                FontFamily = new FontFamily("宋体"), 
                Color = Colors.OrangeRed
            };
        }
    }
}
