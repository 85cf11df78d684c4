// Stand-in for Prism's PrismApplication: Prism is not served here.
// At start it fills the container (RegisterTypes), makes the shell (CreateShell), shows it and calls OnInitialized.
using System.Windows;
using Prism.Ioc;

namespace Prism
{
    public abstract class PrismApplication : Application
    {
        private readonly ServiceContainer container = new();

        public IContainerProvider Container => container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ContainerLocator.Container = container;
            RegisterTypes(container);
            container.Build();
            MainWindow = CreateShell();
            OnInitialized();
        }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
