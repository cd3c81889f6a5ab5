/*
 * Base for reactive objects validated through their data-annotation attributes. IsValid is
 * computed in the constructor and again after every other property change. The IDataErrorInfo
 * indexer fetches one property's first error message on demand.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using ReactiveUI;

namespace GitHub.Validation
{
    /// <summary>
    /// A reactive object whose properties carry DataAnnotations validation attributes. IsValid
    /// follows every property change; IDataErrorInfo gives bindings each property's message.
    /// </summary>
    public abstract class ReactiveValidatableObject : ReactiveObject, IDataErrorInfo
    {
        readonly IServiceProvider serviceProvider;
        bool isValid;

        protected ReactiveValidatableObject(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;

            isValid = ObjectValidation.IsValid(this, serviceProvider);
            // Changes to IsValid itself are ignored, so setting it does not run validation over
            // every property again.
            Changed
                .Where(x => x.PropertyName != "IsValid")
                .Subscribe(_ => IsValid = ObjectValidation.IsValid(this, serviceProvider));
        }

        public bool IsValid
        {
            get { return isValid; }
            private set { this.RaiseAndSetIfChanged(ref isValid, value); }
        }

        public string this[string columnName]
        {
            get { return ObjectValidation.GetError(this, columnName, serviceProvider); }
        }

        public string Error
        {
            // Always null, because errors are reported per property through the indexer.
            get { return null; }
        }
    }
}
