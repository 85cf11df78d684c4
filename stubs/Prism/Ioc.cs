// Stand-in for Prism's container abstraction (Prism.Ioc): Prism is not served here.
// It hands on to Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.DependencyInjection;
using Prism.Regions;

namespace Prism.Ioc
{
    /// <summary>
    /// Prism's IContainerProvider also has named and parameterized Resolve overloads and scopes.
    /// This stub resolves by type only.
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance<T>(T instance) where T : class;

        IContainerRegistry RegisterForNavigation<TView>(string name = null);
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }

    public static class ContainerLocator
    {
        public static IContainerProvider Container { get; internal set; }
    }

    internal sealed class ServiceContainer : IContainerRegistry, IContainerProvider
    {
        private readonly ServiceCollection services = new();
        private IServiceProvider provider;

        internal Dictionary<string, Type> Views { get; } = new();

        public ServiceContainer()
        {
            services.AddSingleton<IRegionManager>(_ => new RegionManager(this));
        }

        public IContainerRegistry RegisterInstance<T>(T instance) where T : class
        {
            services.AddSingleton(instance);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView>(string name = null)
        {
            Views[name ?? typeof(TView).Name] = typeof(TView);
            return this;
        }

        // 未注册的类型（视图、视图模型）按构造函数从容器取参数创建
        public object Resolve(Type type) => provider.GetService(type) ?? ActivatorUtilities.CreateInstance(provider, type);

        internal void Build() => provider = services.BuildServiceProvider();
    }
}
