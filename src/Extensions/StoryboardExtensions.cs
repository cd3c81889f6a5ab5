/*
 * Turns a WPF Storyboard run into an Rx observable that emits one Unit and completes when the
 * storyboard raises Completed.
 */
using GitHub.Helpers;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media.Animation;

namespace GitHub.Extensions
{
    public static class StoryboardExtensions
    {
        static IObservable<Unit> AsObservable(this Storyboard storyboard, Action<Storyboard> beginAction)
        {
            Ensure.ArgumentNotNull(storyboard, "storyboard");

            // Each subscription begins the storyboard again and attaches its own Completed
            // handler.
            return Observable.Create<Unit>(obs =>
            {
                var sad = new SingleAssignmentDisposable();
                var handler = new EventHandler((sender, args) =>
                {
                    obs.OnNext(Unit.Default);
                    obs.OnCompleted();
                });

                // Disposing the subscription detaches this subscription's handler from Completed.
                sad.Disposable = Disposable.Create(() => storyboard.Completed -= handler);
                // The handler is attached before beginAction runs, so a Completed raised by the
                // start itself still reaches the observer.
                storyboard.Completed += handler;

                try
                {
                    beginAction(storyboard);
                }
                catch (Exception ex)
                {
                    // An exception while starting becomes OnError, and the handler stays attached
                    // until the subscription is disposed.
                    obs.OnError(ex);
                }
                return sad;
            });
        }

        public static IObservable<Unit> AsObservable(this Storyboard storyboard)
        {
            return AsObservable(storyboard, s => s.Begin());
        }
    }
}
