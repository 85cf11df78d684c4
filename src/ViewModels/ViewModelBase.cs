/*
 * Base view model: anything added to Disposables is released together when Dispose is called.
 */
using System.Reactive.Disposables;

namespace GifClient.ViewModels
{
    public class ViewModelBase : BindableBase, IDisposable
    {
        public CompositeDisposable Disposables { get; } = new CompositeDisposable();

        public void Dispose()
        {
            Disposables.Dispose();
        }
    }
}
