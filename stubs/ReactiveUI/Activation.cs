// Stand-in for ReactiveUI's API as the program calls it: IViewFor, ISupportsActivation,
// ViewModelActivator and WhenActivated. A view model's blocks run when its activator is activated
// (by code, or by a view showing it); a view's blocks run when the view is loaded and are disposed
// when it is unloaded, which WpfBridge handles. Several of the program's view models have an
// Activator property without declaring ISupportsActivation, so the activator is also found by that
// property.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace ReactiveUI
{
    public interface IViewFor
    {
        object ViewModel { get; set; }
    }

    public interface IViewFor<T> : IViewFor
    {
        new T ViewModel { get; set; }
    }

    public interface ISupportsActivation
    {
        ViewModelActivator Activator { get; }
    }

    public sealed class ViewModelActivator
    {
        readonly object gate = new object();
        readonly List<Func<IEnumerable<IDisposable>>> blocks = new List<Func<IEnumerable<IDisposable>>>();
        CompositeDisposable active;
        int refCount;

        internal static ViewModelActivator Find(object viewModel)
        {
            var activatable = viewModel as ISupportsActivation;
            if (activatable != null)
                return activatable.Activator;

            var property = viewModel == null ? null : viewModel.GetType().GetProperty("Activator", typeof(ViewModelActivator));
            return property != null ? (ViewModelActivator)property.GetValue(viewModel, null) : null;
        }

        internal void AddActivationBlock(Func<IEnumerable<IDisposable>> block)
        {
            lock (gate)
                blocks.Add(block);
        }

        // The blocks run on the first activation; nested activations only count.
        public IDisposable Activate()
        {
            Func<IEnumerable<IDisposable>>[] toRun = null;
            lock (gate)
            {
                if (++refCount == 1)
                    toRun = blocks.ToArray();
            }

            if (toRun != null)
            {
                var disposables = new CompositeDisposable(toRun.SelectMany(x => x()).Where(x => x != null));
                CompositeDisposable previous;
                lock (gate)
                {
                    previous = active;
                    active = disposables;
                }
                if (previous != null)
                    previous.Dispose();
            }

            return Disposable.Create(() => Deactivate());
        }

        public void Deactivate(bool ignoreRefCount = false)
        {
            CompositeDisposable toDispose = null;
            lock (gate)
            {
                if (refCount > 0)
                    refCount--;
                if (ignoreRefCount)
                    refCount = 0;
                if (refCount == 0)
                {
                    toDispose = active;
                    active = null;
                }
            }

            if (toDispose != null)
                toDispose.Dispose();
        }
    }

    public static class ViewForMixins
    {
        public static void WhenActivated(this IReactiveObject This, Action<Action<IDisposable>> block)
        {
            var activator = ViewModelActivator.Find(This);
            if (activator == null)
                throw new InvalidOperationException("WhenActivated needs the view model's Activator to be set first.");

            activator.AddActivationBlock(() =>
            {
                var disposables = new List<IDisposable>();
                block(disposables.Add);
                return disposables;
            });
        }

        public static IDisposable WhenActivated(this IViewFor This, Action<Action<IDisposable>> block)
        {
            return WpfBridge.ActivateView(This, block);
        }
    }
}
