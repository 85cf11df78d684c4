/*
 * Lets the user load a GIF, crop it and save the result. A GIF arrives by drag-and-drop or a file
 * dialog; its pixel size and vertical DPI are read on a worker thread before ImagePath, Loading
 * and Init are updated on the UI thread. Saving shows a settings dialog for the output name and
 * folder, then a result dialog whose run action calls gifsicle with the current Rect and logs the
 * output to a LiteDB history. Rect and Resolution are assigned from outside, and ResetAsync clears
 * the loaded state.
 */
using System.Windows;
using System.Windows.Media;
using GifClient.Model;
using GifClient.Util;
using GifClient.Views;
using MahApps.Metro.Controls.Dialogs;
using Instances;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Windows.Controls;

namespace GifClient.ViewModels
{
    public class CropViewModel(IDialogCoordinator dialogCoordinator) : ViewModelBase
    {
        /// <summary>
        /// Vertical DPI of the loaded image, stored by GetSize and read only by DpiRatio.
        /// </summary>
        private double imgResolution;
        private IDialogCoordinator _dialogCoordinator = dialogCoordinator;
        private string imagePath;
        public string ImagePath
        {
            get => imagePath;
            set => SetProperty(ref imagePath, value);
        }
        /// <summary>
        /// Becomes true once an image has loaded; ResetAsync sets it back to false.
        /// </summary>
        private bool init;

        public bool Init
        {
            get => init;
            set => SetProperty(ref init, value);
        }

        private bool loading;

        public bool Loading
        {
            get => loading;
            set => SetProperty(ref loading, value);
        }

        private int w;

        public int W
        {
            get => w;
            set => SetProperty(ref w, value);
        }

        private int h;

        public int H
        {
            get => h;
            set => SetProperty(ref h, value);
        }
        /// <summary>
        /// Resolution and Rect are plain auto-properties with no change notification; Rect is the
        /// crop region in image pixels that SaveAsync passes to gifsicle.
        /// </summary>
        public double Resolution { get; set; }
        public Int32Rect Rect { get; set; }

        public double DpiRatio
        {
            get
            {
                try
                {
                    // Image DPI divided by Resolution, with 0 when Resolution is unset; for
                    // example, a 96 DPI image with Resolution 144 gives about 0.667.
                    return Resolution == 0 ? 0 : imgResolution / Resolution;
                }
                catch
                {
                    return 0;
                }
            }
        }

        private AsyncReactiveCommand<DragEventArgs> dropUploadCmd;
        public AsyncReactiveCommand<DragEventArgs> DropUploadCmd => dropUploadCmd ??= new AsyncReactiveCommand<DragEventArgs>().WithSubscribe(async x => await DropUploadAsync(x)).AddTo(Disposables);

        public async Task DropUploadAsync(DragEventArgs e)
        {
            // Only file drops that arrive as a string array are handled; any other payload is
            // ignored.
            var data = e.Data.GetData(DataFormats.FileDrop);
            if (data is not string[] fileNames)
                return;
            if (fileNames.Length == 0)
                return;
            var media = new[] { ".gif" };
            // Picks the first dropped path whose lower-cased extension is .gif, so "Clip.GIF"
            // matches and all other files in the drop are skipped.
            var file = fileNames.FirstOrDefault(s => media.Contains(Path.GetExtension(s).ToLowerInvariant()));
            if (file == null)
            {
                return;
            }
            Loading = true;
            // Yields briefly so the Loading state can reach the UI before the image is read.
            await Task.Delay(30);

            // GetSize runs on the thread pool; the path and flags are then set through the
            // dispatcher because the bound view reads them.
            await Task.Run(() =>
            {
                GetSize(file);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ImagePath = file;
                    Loading = false;
                    Init = true;
                });
            });

        }

        private ReactiveCommand<DragEventArgs> dragEnterCmd;
        public ReactiveCommand<DragEventArgs> DragEnterCmd => dragEnterCmd ??= new ReactiveCommand<DragEventArgs>().WithSubscribe(e =>
        {
            // Shows a copy cursor for any file drop, GIF or not; the extension filter is applied
            // only in DropUploadAsync.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }).AddTo(Disposables);

        private AsyncReactiveCommand openGifFileCmd;
        public AsyncReactiveCommand OpenGifFileCmd => openGifFileCmd ??= new AsyncReactiveCommand().WithSubscribe(OpenGifFileAsync).AddTo(Disposables);

        private async Task OpenGifFileAsync()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = false,
                Filter = "gif|*.gif"
            };
            if (openFileDialog.ShowDialog() != true)
                return;

            if (!Directory.Exists(Config.Instance.TempDir))
                Directory.CreateDirectory(Config.Instance.TempDir);

            Loading = true;
            await Task.Delay(30);

            await Task.Factory.StartNew(() =>
            {
                GetSize(openFileDialog.FileName);
                
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ImagePath= openFileDialog.FileName;
                    Loading = false;
                    Init = true;
                });
            });


        }
        public void GetSize(string s)
        {
            // The bitmap is disposed straight after its size and DPI are read, so the file is not
            // kept open.
            using(var img= new System.Drawing.Bitmap(s))
            {
                W = img.Width; 
                H = img.Height;
                imgResolution = img.VerticalResolution;
            }
        }

        private AsyncReactiveCommand saveCmd;
        public AsyncReactiveCommand SaveCmd => saveCmd ??= new AsyncReactiveCommand().WithSubscribe(SaveAsync).AddTo(Disposables);

        private async Task SaveAsync()
        {
            // One dialog instance hosts first the save-settings view and then the result view, and
            // both close actions hide this same dialog.
            var dialog = new CustomDialog()
            {
                DialogContentMargin = new GridLength(0),
                Background = Brushes.Transparent
            };
            var vm = new SaveSettingViewModel();
            vm.CloseAction = async () => await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
            // The suggested name comes from Utils.GetName applied to "Gifify.gif" in the chosen
            // folder, cut down to just the file name.
            vm.FileName.Value = Path.GetFileName(Utils.GetName(Path.Combine(vm.Outdir.Value,  "Gifify.gif")));
            dialog.Content=new SaveSettingView() {DataContext = vm };

            await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
            // Waits until the dialog is unloaded; a false or missing DialogResult ends the save
            // with nothing exported.
            await dialog.WaitUntilUnloadedAsync();
            if (!vm.DialogResult.GetValueOrDefault())
                return;
            var rvm = new ResultViewModel();
            rvm.CloseAction = async () => await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
            rvm.FileName=vm.FileName.Value;
            rvm.Outdir=vm.Outdir.Value;
            // Does the export itself; when it runs is up to ResultViewModel.
            rvm.RunAction = () =>
            {
                var output = Path.Combine(vm.Outdir.Value, vm.FileName.Value);
                // Adds .gif when the name lacks it, with a case-insensitive check, so "out"
                // becomes "out.gif" while "a.GIF" is kept.
                if (!output.ToLower().EndsWith(".gif"))
                {
                    output = output+".gif";
                }
                var fileInfo = new FileInfo(output);
                // An existing output is deleted first; if the delete throws, a new name is built
                // with Utils.GetName and the output path is rebuilt from it.
                if (fileInfo.Exists)
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch
                    {
                        vm.FileName.Value = Path.GetFileName(Utils.GetName(Path.Combine(vm.Outdir.Value, vm.FileName.Value)));
                        output = Path.Combine(vm.Outdir.Value, vm.FileName.Value);
                    }
                }
                else
                {
                    // A new output's folder may not exist yet, so it is created before gifsicle
                    // writes there.
                    if(!fileInfo.Directory.Exists)
                        fileInfo.Directory.Create();
                }
                //--crop 200,200+100x100
                string[] args = {"--crop", $"{Rect.X},{Rect.Y}+{Rect.Width}x{Rect.Height}", "-i", ImagePath, "-o", output };
                // Blocks until gifsicle exits, so the file size read below refers to the finished
                // output.
                CMDAsync(args).Wait();

                // The history database is kept at Documents\Gifify\data.db.
                var rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Gifify");
                if (!Directory.Exists(rootPath))
                    Directory.CreateDirectory(rootPath);

                // For example, Rect at (10,20) with size 100x50 produces the crop argument
                // "10,20+100x50" above and the Size "100x50" here.
                using var db = new LiteDB.LiteDatabase(Path.Combine(rootPath, "data.db"));
                var collection = db.GetCollection<History>("History", LiteDB.BsonAutoId.ObjectId);
                var item = new History()
                {
                    Name = Path.GetFileNameWithoutExtension(output),
                    Img = output,
                    CreateTime = DateTime.Now,
                    FileSize = new FileInfo(output).Length,
                    Size = $"{Rect.Width}x{Rect.Height}"
                };
                // CreateTime has a unique index, so inserting an entry whose CreateTime equals an
                // existing one fails.
                collection.EnsureIndex(x => x.CreateTime, true);
                collection.Insert(item);

            };
            dialog.Content = new ResultView() { DataContext = rvm };
            await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
            await dialog.WaitUntilUnloadedAsync();
            // Accepting the result dialog resets the view without asking for confirmation.
            if(rvm.DialogResult.GetValueOrDefault())
                await ResetAsync();
        }

        /// <summary>
        /// Builds one command line by joining the arguments with spaces, wrapping any argument that
        /// contains a space in double quotes, then runs the bundled gifsicle.
        /// </summary>
        private static async Task CMDAsync(string[] arguments)
        {
            try
            {
                var sb = new System.Text.StringBuilder();
                foreach (var arg in arguments)
                {
                    if (arg.Contains(" "))
                    {
                        sb.Append("\"" + arg + "\" ");
                    }
                    else
                    {
                        sb.Append(arg + " ");
                    }
                }

                // The executable path is the app base directory plus
                // lib\gifsicle\x64\gifsicle.exe.
                var result = await Instance.FinishAsync(AppContext.BaseDirectory + @"lib\gifsicle\x64\gifsicle.exe ", sb.ToString());
                if (result.ExitCode != 0)
                {
                    // A non-zero exit code is only written to standard error, along with
                    // gifsicle's error lines.
                    Console.Error.WriteLine($"command failed with exit code {result.ExitCode}: {string.Join('\n', result.ErrorData)}");
                }
            }
            catch
            {

            }

        }

        private AsyncReactiveCommand resetCmd;
        public AsyncReactiveCommand ResetCmd =>
            resetCmd ??= new AsyncReactiveCommand().WithSubscribe(() => ResetAsync(true)).AddTo(Disposables);

        private async Task ResetAsync(bool confirm = false)
        {
            if (confirm)
            {


                var dialog = new CustomDialog()
                {
                    DialogContentMargin = new GridLength(0),
                    Background = Brushes.Transparent
                };
                // Two-button message dialog whose texts come from the current language resources;
                // only a true DialogResult continues to the reset.
                var vvm = new MsgViewModel
                {
                    Text = LanguageManager.CurrentLanguage["ExportLoadingTip"] as string,
                    ButtonText1Show = true,
                    ButtonText2Show = true,
                    ButtonText1 = LanguageManager.CurrentLanguage["MsgButtonText1"] as string,
                    ButtonText2 = LanguageManager.CurrentLanguage["MsgButtonText2"] as string
                };

                vvm.CloseAction = async () => await _dialogCoordinator.HideMetroDialogAsync(this, dialog);
                dialog.Content = new MsgView() { DataContext = vvm };
                await _dialogCoordinator.ShowMetroDialogAsync(this, dialog);
                await dialog.WaitUntilUnloadedAsync();
                if (!vvm.DialogResult.GetValueOrDefault())
                    return;
            }

            // Clearing Init, Rect and ImagePath returns the view to its empty, no-image state.
            Init = false;
            Rect = Int32Rect.Empty;
            ImagePath = string.Empty;
        }
    }
}
