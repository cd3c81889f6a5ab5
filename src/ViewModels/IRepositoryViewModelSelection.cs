/*
 * Exposes the current repository view model as read-only, adding property-change notification and
 * logging through its base interfaces.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

using NLog;
using ReactiveUI;
using ReactiveUI.Xaml;
using GitHub.Primitives;
using GitHub.Extensions;

namespace GitHub.ViewModels {
  public interface IRepositoryViewModelSelection : IReactiveNotifyPropertyChanged, IEnableLogger {
    IRepositoryViewModel CurrentRepositoryViewModel { get; }
  }
}
