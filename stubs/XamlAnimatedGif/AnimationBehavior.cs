// Stand-in for XamlAnimatedGif's AnimationBehavior: XamlAnimatedGif is not served here.
// A plain stand-in: SourceUri shows the picture's first frame in the Image and then raises the Loaded event (again when
// the Image is loaded anew, e.g. its view is shown again).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace XamlAnimatedGif
{
    public static class AnimationBehavior
    {
        public static readonly DependencyProperty SourceUriProperty = DependencyProperty.RegisterAttached(
            "SourceUri", typeof(Uri), typeof(AnimationBehavior), new PropertyMetadata(null, OnSourceUriChanged));

        public static readonly RoutedEvent LoadedEvent = EventManager.RegisterRoutedEvent(
            "Loaded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AnimationBehavior));

        public static Uri GetSourceUri(Image image) => (Uri)image.GetValue(SourceUriProperty);

        public static void SetSourceUri(Image image, Uri value) => image.SetValue(SourceUriProperty, value);

        public static void AddLoadedHandler(DependencyObject d, RoutedEventHandler handler) => (d as UIElement)?.AddHandler(LoadedEvent, handler);

        public static void RemoveLoadedHandler(DependencyObject d, RoutedEventHandler handler) => (d as UIElement)?.RemoveHandler(LoadedEvent, handler);

        private static void OnSourceUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (Image)d;
            image.Loaded -= Image_Loaded;
            if (e.NewValue is not Uri uri || string.IsNullOrEmpty(uri.OriginalString))
            {
                image.Source = null;
                return;
            }
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = uri;
            bitmap.EndInit();
            image.Source = bitmap;
            // Loaded is raised once the Image is loaded, and again each time it is loaded anew (CropView rebuilds its crop area on it)
            image.Loaded += Image_Loaded;
            if (image.IsLoaded)
                image.RaiseEvent(new RoutedEventArgs(LoadedEvent, image));
        }

        private static void Image_Loaded(object sender, RoutedEventArgs e) => ((Image)sender).RaiseEvent(new RoutedEventArgs(LoadedEvent, sender));
    }
}
