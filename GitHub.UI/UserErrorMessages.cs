using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// Shows, in place, the user errors of one type that are thrown while the view is active
    /// (message, then cause or resolution on the next line), instead of a dialog.
    /// </summary>
    public class UserErrorMessages : TextBlock
    {
        public UserErrorMessages()
        {
            TextWrapping = TextWrapping.Wrap;
            Foreground = GitHubBrushes.GitHubErrorBrush;
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handles every TUserError thrown until the result is disposed: the error is shown here
        /// and answered with CancelOperation. The shown error is cleared each time
        /// clearWhenChanged yields true.
        /// </summary>
        /// <remarks>
        /// UserError is ReactiveUI's, which this assembly does not reference, so its static
        /// RegisterHandler&lt;T&gt;(Func&lt;T, IObservable&lt;RecoveryOptionResult&gt;&gt;) is found on
        /// TUserError's base types by name.
        /// </remarks>
        public IDisposable RegisterHandler<TUserError>(IObservable<bool> clearWhenChanged)
        {
            var register = BaseTypes(typeof(TUserError))
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .First(m => m.Name == "RegisterHandler"
                    && m.IsGenericMethodDefinition
                    && m.GetParameters().Length == 1
                    && ReturnsObservable(m.GetParameters()[0].ParameterType))
                .MakeGenericMethod(typeof(TUserError));
            var handlerType = register.GetParameters()[0].ParameterType;
            var resultType = handlerType.GetGenericArguments()[1].GetGenericArguments()[0];
            var show = typeof(UserErrorMessages)
                .GetMethod("Show", BindingFlags.NonPublic | BindingFlags.Instance)
                .MakeGenericMethod(typeof(TUserError), resultType);

            var registration = (IDisposable)register.Invoke(null, new object[] { Delegate.CreateDelegate(handlerType, this, show) });
            var clearing = clearWhenChanged
                .Where(clear => clear)
                .Subscribe(_ => OnDispatcher(() => ShowMessage(null)));
            return new CompositeDisposable(registration, clearing);
        }

        IObservable<TResult> Show<TUserError, TResult>(TUserError userError)
        {
            var message = Read(userError, "ErrorMessage");
            var cause = Read(userError, "ErrorCauseOrResolution");
            OnDispatcher(() => ShowMessage(string.IsNullOrEmpty(cause) ? message : message + Environment.NewLine + cause));
            return Observable.Return((TResult)Enum.Parse(typeof(TResult), "CancelOperation"));
        }

        void ShowMessage(string text)
        {
            Text = text;
            Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        void OnDispatcher(Action action)
        {
            if (Dispatcher.CheckAccess())
                action();
            else
                Dispatcher.BeginInvoke(action);
        }

        static bool ReturnsObservable(Type funcType)
        {
            var result = funcType.GetGenericArguments().Last();
            return result.IsGenericType && result.GetGenericTypeDefinition() == typeof(IObservable<>);
        }

        static System.Collections.Generic.IEnumerable<Type> BaseTypes(Type type)
        {
            for (; type != null; type = type.BaseType)
                yield return type;
        }

        static string Read(object source, string propertyName)
        {
            var property = source.GetType().GetProperty(propertyName);
            return property == null ? null : property.GetValue(source) as string;
        }
    }
}
