/*
 * Adds to the JavaScript delegate the tutorial's reactive state: a cancel command, an observable
 * of strings for fired triggers, popup and active flags, height, an end flag and the popup target.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The tutorial UI view model.
    /// </summary>
    public interface ITutorialViewModel : IReactiveObject, ITutorialJsDelegate
    {
        ReactiveCommand<Unit> Cancel { get; }

        IObservable<string> TriggerFired { get; }

        bool IsPopupVisible { get; set; }

        bool IsActive { get; set; }

        double Height { get; }

        bool IsEnded { get; }

        string Target { get; }
    }
}
