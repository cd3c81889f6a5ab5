using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;

namespace GitHub.Validation
{
    /// <summary>
    /// Checks each value of a property (or any observable) against rules and publishes the outcome
    /// as ValidationResult, which views show through GitHub.UI's ValidationMessage.
    /// </summary>
    public abstract class ReactivePropertyValidator : ReactiveObject
    {
        ReactivePropertyValidationResult validationResult = ReactivePropertyValidationResult.Unvalidated;

        public ReactivePropertyValidationResult ValidationResult
        {
            get { return validationResult; }
            protected set { this.RaiseAndSetIfChanged(ref validationResult, value); }
        }

        /// <summary>
        /// Forgets the outcome (back to Unvalidated) and drops a check still running; the next
        /// value is checked again.
        /// </summary>
        public abstract IObservable<Unit> ResetAsync();

        public static ReactivePropertyValidator<T> ForObservable<T>(IObservable<T> propertyObservable)
        {
            return new ReactivePropertyValidator<T>(propertyObservable);
        }

        public static ReactivePropertyValidator<TProperty> For<TObject, TProperty>(TObject source, Expression<Func<TObject, TProperty>> property)
        {
            return ForObservable(source.WhenAnyValue(property));
        }
    }

    /// <summary>
    /// Rules are added fluently and run in the order added; the first that fails gives the
    /// message. Nothing is checked before the first rule is added; each added rule checks the
    /// latest value again, so the outcome always reflects every rule. A newer value cancels a
    /// check of an older one that is still running.
    /// </summary>
    public class ReactivePropertyValidator<T> : ReactivePropertyValidator
    {
        readonly List<Func<T, IObservable<ReactivePropertyValidationResult>>> rules = new List<Func<T, IObservable<ReactivePropertyValidationResult>>>();
        readonly Subject<Unit> rulesChanged = new Subject<Unit>();
        readonly Subject<Unit> resets = new Subject<Unit>();

        public ReactivePropertyValidator(IObservable<T> propertyObservable)
        {
            propertyObservable
                .CombineLatest(rulesChanged, (value, _) => value)
                .Select(value => Validate(value).TakeUntil(resets))
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(result => ValidationResult = result);
        }

        public ReactivePropertyValidator<T> IfTrue(Func<T, bool> predicate, string errorMessage)
        {
            return IfTrueAsync(value => Observable.Return(predicate(value)), errorMessage);
        }

        public ReactivePropertyValidator<T> IfFalse(Func<T, bool> predicate, string errorMessage)
        {
            return IfTrue(value => !predicate(value), errorMessage);
        }

        public ReactivePropertyValidator<T> IfNull(string errorMessage)
        {
            return IfTrue(value => value == null, errorMessage);
        }

        public ReactivePropertyValidator<T> IfTrueAsync(Func<T, IObservable<bool>> predicate, string errorMessage)
        {
            rules.Add(value => predicate(value).Select(failed => failed
                ? ReactivePropertyValidationResult.Failure(errorMessage)
                : ReactivePropertyValidationResult.Success));
            rulesChanged.OnNext(Unit.Default);
            return this;
        }

        public override IObservable<Unit> ResetAsync()
        {
            return Observable.Start(() =>
            {
                resets.OnNext(Unit.Default);
                ValidationResult = ReactivePropertyValidationResult.Unvalidated;
            }, RxApp.MainThreadScheduler);
        }

        IObservable<ReactivePropertyValidationResult> Validate(T value)
        {
            return rules.ToArray()
                .Select(rule => Observable.Defer(() => rule(value)).Take(1))
                .Concat()
                .FirstOrDefaultAsync(result => !result.IsValid)
                .Select(failure => failure ?? ReactivePropertyValidationResult.Success);
        }
    }
}
