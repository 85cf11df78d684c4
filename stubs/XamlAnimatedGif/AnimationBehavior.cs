// Stand-in for XamlAnimatedGif's AnimationBehavior: XamlAnimatedGif is not served here.
// A plain stand-in: SourceUri shows the picture's first frame in the Image and then raises the Loaded event.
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
            image.RaiseEvent(new RoutedEventArgs(LoadedEvent, image));
        }
    }
}
