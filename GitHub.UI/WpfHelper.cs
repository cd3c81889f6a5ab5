using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GitHub.UI
{
    public static class WpfHelper
    {
        /// <summary>
        /// The element itself or its nearest ancestor of type T, or null. Text elements (a Run
        /// under the mouse) are walked up through their logical parents until a visual is reached.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                var found = element as T;
                if (found != null)
                    return found;
                element = element is Visual
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        /// <summary>
        /// The first descendant of type T, searched depth first, or null.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var found = child as T ?? child.FindVisualChild<T>();
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Makes Alt+key (or the key alone where no text box has focus) invoke the element, until
        /// the result is disposed.
        /// </summary>
        public static IDisposable RegisterAccessKey(this IInputElement element, string key)
        {
            AccessKeyManager.Register(key, element);
            return Disposable.Create(() => AccessKeyManager.Unregister(key, element));
        }
    }
}
