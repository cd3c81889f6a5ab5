/*
 * An attached boolean lets an element handle access-key presses and possibly become the access-key
 * scope. Setting it to true registers a static handler through AccessKeyManager, and setting it to
 * false removes it. The handler leaves the scope alone when nothing is focused, when the element
 * itself has focus, or when the element is found below the focused element. Otherwise it sets the
 * scope to the element.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GitHub.Helpers
{
    public static class AccessKeysManagerScoping
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(AccessKeysManagerScoping), new PropertyMetadata(false, OnIsEnabledChanged));

        [AttachedPropertyBrowsableForType(typeof(DependencyObject))]
        public static bool GetIsEnabled(DependencyObject d)
        {
            return (bool)d.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject d, bool value)
        {
            d.SetValue(IsEnabledProperty, value);
        }

        static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                AccessKeyManager.AddAccessKeyPressedHandler(d, HandleAccessKeyPressed);
            }
            else
            {
                AccessKeyManager.RemoveAccessKeyPressedHandler(d, HandleAccessKeyPressed);
            }
        }

        static void HandleAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
            var focusedElement = Keyboard.FocusedElement as FrameworkElement;

            if (focusedElement == null)
            {
                return;
            }

            if (Equals(sender, focusedElement))
            {
                return;
            }

            // Walks down from the focused element while each level has exactly one visual child.
            // Finding the sender as a direct child stops the walk; reaching a branching level or a
            // childless one scopes to the sender. Example: a focused Border holds one Grid, which
            // has three children, none of them the sender. The walk descends to the Grid, and its
            // count of 3 sets the scope.
            DependencyObject current = focusedElement;
            while (current != null)
            {
                var childCount = VisualTreeHelper.GetChildrenCount(current);

                for (var i = 0; i < childCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child == sender)
                    {
                        return;
                    }
                }

                if (childCount > 1)
                {
                    e.Scope = sender;
                    return;
                }

                if (childCount == 1)
                {
                    current = VisualTreeHelper.GetChild(current, 0);
                }
                else
                {
                    e.Scope = sender;
                    return;
                }
            }
        }
    }
}
