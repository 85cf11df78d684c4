namespace GifClient.ViewModels
{
    //TODO(issue 9)
    public class VipViewModel : ViewModelBase
    {
        public Action CloseAction { get; set; }

        public bool? DialogResult { get; set; }
    }
}
