using MahApps.Metro.Controls.Dialogs;

namespace GifClient.ViewModels
{
    //TODO(issue 6)
    public class EditorViewModel : ViewModelBase
    {
        public EditorViewModel(IDialogCoordinator dialogCoordinator)
        {
        }

        public bool FlipX { get; set; }

        public bool FlipY { get; set; }

        public void SetCWH(double w, double h)
        {
        }
    }
}
