using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// Shows the message of a validator's result while that result is invalid (and, where the
    /// result says so, meant to be displayed); otherwise it is collapsed.
    /// </summary>
    /// <remarks>
    /// The validators are the program's (GitHub.Validation), which this assembly does not
    /// reference. A validator raises PropertyChanged for its ValidationResult, and the result has
    /// IsValid, Message and DisplayValidationError; these are read by name.
    /// </remarks>
    public class ValidationMessage : TextBlock
    {
        public static readonly DependencyProperty ReactiveValidatorProperty = DependencyProperty.Register(
            "ReactiveValidator", typeof(INotifyPropertyChanged), typeof(ValidationMessage),
            new PropertyMetadata(null, OnReactiveValidatorChanged));

        public ValidationMessage()
        {
            TextWrapping = TextWrapping.Wrap;
            Foreground = GitHubBrushes.GitHubErrorBrush;
            Visibility = Visibility.Collapsed;
        }

        public INotifyPropertyChanged ReactiveValidator
        {
            get { return (INotifyPropertyChanged)GetValue(ReactiveValidatorProperty); }
            set { SetValue(ReactiveValidatorProperty, value); }
        }

        static void OnReactiveValidatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var message = (ValidationMessage)d;
            var oldValidator = e.OldValue as INotifyPropertyChanged;
            if (oldValidator != null)
                oldValidator.PropertyChanged -= message.OnValidatorPropertyChanged;
            var newValidator = e.NewValue as INotifyPropertyChanged;
            if (newValidator != null)
                newValidator.PropertyChanged += message.OnValidatorPropertyChanged;
            message.ShowResult();
        }

        void OnValidatorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ValidationResult")
            {
                if (Dispatcher.CheckAccess())
                    ShowResult();
                else
                    Dispatcher.BeginInvoke(new System.Action(ShowResult));
            }
        }

        void ShowResult()
        {
            var result = Read(ReactiveValidator, "ValidationResult");
            var text = Read(result, "Message") as string;
            var show = result != null
                && !(bool)(Read(result, "IsValid") ?? true)
                && (bool)(Read(result, "DisplayValidationError") ?? true)
                && !string.IsNullOrEmpty(text);
            Text = show ? text : null;
            Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The most derived public property of that name wins (a generic validator may hide the
        /// property of its base with "new").
        /// </summary>
        static object Read(object source, string propertyName)
        {
            if (source == null)
                return null;
            for (var type = source.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property.GetValue(source);
            }
            return null;
        }
    }
}
