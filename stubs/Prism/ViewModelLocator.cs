// Stand-in for Prism's ViewModelLocator (Prism.Mvvm): Prism is not served here.
// AutoWireViewModel="True" sets the view's DataContext while the XAML is read (inside InitializeComponent):
// GifClient.Views.XView gets GifClient.ViewModels.XViewModel, made by the container with its constructor's services.
using System.Windows;
using Prism.Ioc;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, OnAutoWireViewModelChanged));

        public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not true || d is not FrameworkElement view || ContainerLocator.Container == null) return;
            var viewType = view.GetType();
            var vmType = viewType.Assembly.GetType(viewType.FullName.Replace(".Views.", ".ViewModels.") + "Model");
            if (vmType != null)
            {
                view.DataContext = ContainerLocator.Container.Resolve(vmType);
            }
        }
    }
}
