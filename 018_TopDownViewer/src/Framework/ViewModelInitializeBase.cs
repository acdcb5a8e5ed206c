using System.Threading.Tasks;
using GalaSoft.MvvmLight;

namespace TopDown.Windows.Framework
{
  /// <summary>
  /// A view model that sets itself up in two steps: InitializeSync runs at once, on the caller's
  /// thread; InitializeAsync follows, and the caller does not wait for it.
  /// </summary>
  public abstract class ViewModelInitializeBase : ViewModelBase
  {
    /// <summary>
    /// async void: Initialize is called from constructors. An exception in InitializeAsync goes to
    /// the dispatcher's unhandled-exception handler (see Logger).
    /// </summary>
    public async void Initialize()
    {
      InitializeSync();
      await InitializeAsync();
    }

    protected virtual void InitializeSync()
    {
    }

    protected virtual Task InitializeAsync()
    {
      return Task.CompletedTask;
    }
  }
}
