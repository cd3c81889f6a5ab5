using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using GitHub.Validation;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Extensions
{
    /// <summary>
    /// A Caliburn.Micro screen that is also a ReactiveUI object, so RaiseAndSetIfChanged, ToProperty
    /// and WhenAny work on it, and whose properties are checked by the validation attributes they
    /// carry (IDataErrorInfo). A property is checked again each time it changes and by Validate().
    /// </summary>
    public class ReactiveScreen : Screen, IReactiveObject, IReactiveNotifyPropertyChanged, IDataErrorInfo
    {
        static readonly ConcurrentDictionary<Type, ISet<string>> validatedPropertiesByType =
            new ConcurrentDictionary<Type, ISet<string>>();

        readonly IServiceProvider serviceProvider;
        readonly ReactiveChangeNotifier notifier;
        readonly Dictionary<string, string> errors = new Dictionary<string, string>();

        public ReactiveScreen() : this(null)
        {
        }

        /// <summary>
        /// The service provider is handed to the validation attributes through their ValidationContext.
        /// </summary>
        public ReactiveScreen(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            notifier = new ReactiveChangeNotifier(this);
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public IObservable<IReactivePropertyChangedEventArgs<object>> Changing
        {
            get { return notifier.Changing; }
        }

        public IObservable<IReactivePropertyChangedEventArgs<object>> Changed
        {
            get { return notifier.Changed; }
        }

        /// <summary>
        /// The shell that shows this screen as its modal view (it sets Parent); null otherwise.
        /// </summary>
        protected IShellViewModel ParentShell
        {
            get { return Parent as IShellViewModel; }
        }

        public bool IsValid
        {
            get { return errors.Count == 0; }
        }

        public string Error
        {
            get { return errors.Count == 0 ? null : string.Join(Environment.NewLine, errors.Values); }
        }

        public string this[string columnName]
        {
            get { return ValidateProperty(columnName); }
        }

        /// <summary>
        /// Checks every validated property; false when any of them has an error.
        /// </summary>
        public bool Validate()
        {
            foreach (var name in GetValidatedProperties())
                ValidateProperty(name);
            return IsValid;
        }

        public IDisposable SuppressChangeNotifications()
        {
            return notifier.Suppress();
        }

        void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args)
        {
            if (!IsNotifying || !notifier.IsEnabled)
                return;

            var handler = PropertyChanging;
            if (handler != null)
                handler(this, args);
            notifier.OnChanging(args.PropertyName);
        }

        void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            NotifyOfPropertyChange(args.PropertyName);
        }

        /// <summary>
        /// Every change (the screen's own and Caliburn's) reaches PropertyChanged and Changed; then
        /// the changed property is validated, after the handlers have updated what it depends on.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!notifier.IsEnabled)
                return;

            base.OnPropertyChanged(e);
            notifier.OnChanged(e.PropertyName);

            if (!string.IsNullOrEmpty(e.PropertyName) && GetValidatedProperties().Contains(e.PropertyName))
                ValidateProperty(e.PropertyName);
        }

        string ValidateProperty(string propertyName)
        {
            if (propertyName == null || !GetValidatedProperties().Contains(propertyName))
                return null;

            var error = ObjectValidation.GetError(this, propertyName, serviceProvider);
            var wasValid = IsValid;
            if (error == null)
                errors.Remove(propertyName);
            else
                errors[propertyName] = error;

            if (wasValid != IsValid)
                NotifyOfPropertyChange("IsValid");
            return error;
        }

        ISet<string> GetValidatedProperties()
        {
            return validatedPropertiesByType.GetOrAdd(GetType(), type => new HashSet<string>(type
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.GetIndexParameters().Length == 0 && x.IsDefined(typeof(ValidationAttribute), true))
                .Select(x => x.Name)));
        }
    }
}
