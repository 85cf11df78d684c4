// Stand-in for Prism's regions (Prism.Regions): Prism is not served here.
// A region is a ContentControl named with RegionManager.RegionName; RequestNavigate puts the view registered
// under that name into it (one view per name, made once and reused) and calls back with the result.
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
    }

    public class NavigationContext
    {
        public NavigationContext(Uri uri) => Uri = uri;

        public Uri Uri { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationContext Context { get; }

        public bool? Result { get; }
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private static readonly Dictionary<string, ContentControl> regions = new();
        private readonly Dictionary<string, object> views = new();
        private readonly ServiceContainer container;

        internal RegionManager(ServiceContainer container) => this.container = container;

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ContentControl control && e.NewValue is string name)
            {
                regions[name] = control;
            }
        }

        /// <summary>
        /// Prism reports an unknown region, or a view it cannot create, through the callback as a
        /// failed result. This stub throws KeyNotFoundException instead, and it calls no
        /// INavigationAware methods.
        /// </summary>
        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
        {
            if (!views.TryGetValue(source, out var view))
            {
                view = container.Resolve(container.Views[source]);
                views[source] = view;
            }
            regions[regionName].Content = view;
            navigationCallback?.Invoke(new NavigationResult(new NavigationContext(new Uri(source, UriKind.RelativeOrAbsolute)), true));
        }
    }
}
