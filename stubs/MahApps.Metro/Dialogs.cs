// Stand-in for MahApps.Metro's dialogs (MahApps.Metro.Controls.Dialogs): MahApps.Metro is not served here.
// A CustomDialog shows over the main window, on its adorner layer above a dimmed backdrop, until it is hidden;
// once unloaded the same dialog can be shown again.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MahApps.Metro.Controls.Dialogs
{
    public interface IDialogCoordinator
    {
        Task ShowMetroDialogAsync(object context, CustomDialog dialog);

        Task HideMetroDialogAsync(object context, CustomDialog dialog);
    }

    public class DialogCoordinator : IDialogCoordinator
    {
        public static readonly IDialogCoordinator Instance = new DialogCoordinator();

        /// <summary>
        /// This stub ignores context and always shows the dialog over the content of
        /// Application.Current.MainWindow; MahApps instead uses context to find the window that the
        /// view model is registered with.
        /// </summary>
        public Task ShowMetroDialogAsync(object context, CustomDialog dialog)
        {
            var content = (UIElement)Application.Current.MainWindow.Content;
            var loaded = new TaskCompletionSource();
            RoutedEventHandler onLoaded = null;
            onLoaded = (s, e) =>
            {
                dialog.Loaded -= onLoaded;
                loaded.TrySetResult();
            };
            dialog.Loaded += onLoaded;
            dialog.Host = new DialogAdorner(content, dialog);
            AdornerLayer.GetAdornerLayer(content).Add(dialog.Host);
            return loaded.Task;
        }

        public Task HideMetroDialogAsync(object context, CustomDialog dialog)
        {
            if (dialog.Host != null)
            {
                AdornerLayer.GetAdornerLayer(dialog.Host.AdornedElement)?.Remove(dialog.Host);
                dialog.Host.Release();
                dialog.Host = null;
            }
            return Task.CompletedTask;
        }
    }

    public class CustomDialog : ContentControl
    {
        public CustomDialog()
        {
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
        }

        // 保留给调用方；替身总是把内容居中显示
        public GridLength DialogContentMargin { get; set; }

        internal DialogAdorner Host { get; set; }

        public Task WaitUntilUnloadedAsync()
        {
            if (!IsLoaded) return Task.CompletedTask;
            var unloaded = new TaskCompletionSource();
            RoutedEventHandler onUnloaded = null;
            onUnloaded = (s, e) =>
            {
                Unloaded -= onUnloaded;
                unloaded.TrySetResult();
            };
            Unloaded += onUnloaded;
            return unloaded.Task;
        }
    }

    internal sealed class DialogAdorner : Adorner
    {
        private readonly Grid backdrop;

        public DialogAdorner(UIElement adornedElement, CustomDialog dialog) : base(adornedElement)
        {
            backdrop = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
            backdrop.Children.Add(dialog);
            AddVisualChild(backdrop);
        }

        internal void Release()
        {
            backdrop.Children.Clear();
            RemoveVisualChild(backdrop);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => backdrop;

        protected override Size MeasureOverride(Size constraint)
        {
            backdrop.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            backdrop.Arrange(new Rect(AdornedElement.RenderSize));
            return finalSize;
        }
    }
}
