// Stand-in for ReactiveUI's API as the program calls it: the ReactiveUI.Events `x.Events().Name`
// wrappers, for the WPF elements and events the views use. Each property is an observable of the
// event's arguments, subscribed to the element's event while observed. The Events() extension sits in
// the ReactiveUI namespace because the callers reach it through `using ReactiveUI;` only; the wrapper
// classes live in ReactiveUI.Events. Only views load this file's types.
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ReactiveUI.Events;

namespace ReactiveUI
{
    public static class EventsMixin
    {
        public static UIElementEvents Events(this UIElement This)
        {
            return new UIElementEvents(This);
        }

        public static FrameworkElementEvents Events(this FrameworkElement This)
        {
            return new FrameworkElementEvents(This);
        }

        public static ControlEvents Events(this Control This)
        {
            return new ControlEvents(This);
        }

        public static WindowEvents Events(this Window This)
        {
            return new WindowEvents(This);
        }

        public static ThumbEvents Events(this Thumb This)
        {
            return new ThumbEvents(This);
        }

        public static ButtonBaseEvents Events(this ButtonBase This)
        {
            return new ButtonBaseEvents(This);
        }

        public static TextBoxBaseEvents Events(this TextBoxBase This)
        {
            return new TextBoxBaseEvents(This);
        }
    }
}

namespace ReactiveUI.Events
{
    /// <summary>
    /// Only the events listed here are wrapped; ReactiveUI's generated wrapper for a UIElement also
    /// exposes events such as GotFocus and MouseEnter, which have no property in this stub.
    /// </summary>
    public class UIElementEvents
    {
        readonly UIElement This;

        public UIElementEvents(UIElement This)
        {
            this.This = This;
        }

        public IObservable<KeyEventArgs> KeyDown
        {
            get { return Observable.FromEvent<KeyEventHandler, KeyEventArgs>(h => (sender, e) => h(e), h => This.KeyDown += h, h => This.KeyDown -= h); }
        }

        public IObservable<KeyEventArgs> KeyUp
        {
            get { return Observable.FromEvent<KeyEventHandler, KeyEventArgs>(h => (sender, e) => h(e), h => This.KeyUp += h, h => This.KeyUp -= h); }
        }

        public IObservable<KeyEventArgs> PreviewKeyDown
        {
            get { return Observable.FromEvent<KeyEventHandler, KeyEventArgs>(h => (sender, e) => h(e), h => This.PreviewKeyDown += h, h => This.PreviewKeyDown -= h); }
        }

        public IObservable<KeyEventArgs> PreviewKeyUp
        {
            get { return Observable.FromEvent<KeyEventHandler, KeyEventArgs>(h => (sender, e) => h(e), h => This.PreviewKeyUp += h, h => This.PreviewKeyUp -= h); }
        }

        public IObservable<MouseButtonEventArgs> MouseDown
        {
            get { return Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(h => (sender, e) => h(e), h => This.MouseDown += h, h => This.MouseDown -= h); }
        }

        public IObservable<MouseButtonEventArgs> MouseUp
        {
            get { return Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(h => (sender, e) => h(e), h => This.MouseUp += h, h => This.MouseUp -= h); }
        }

        public IObservable<MouseButtonEventArgs> MouseLeftButtonUp
        {
            get { return Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(h => (sender, e) => h(e), h => This.MouseLeftButtonUp += h, h => This.MouseLeftButtonUp -= h); }
        }

        public IObservable<MouseButtonEventArgs> PreviewMouseUp
        {
            get { return Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(h => (sender, e) => h(e), h => This.PreviewMouseUp += h, h => This.PreviewMouseUp -= h); }
        }

        public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown
        {
            get { return Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(h => (sender, e) => h(e), h => This.PreviewMouseLeftButtonDown += h, h => This.PreviewMouseLeftButtonDown -= h); }
        }

        public IObservable<MouseEventArgs> MouseMove
        {
            get { return Observable.FromEvent<MouseEventHandler, MouseEventArgs>(h => (sender, e) => h(e), h => This.MouseMove += h, h => This.MouseMove -= h); }
        }

        public IObservable<DragEventArgs> PreviewDragEnter
        {
            get { return Observable.FromEvent<DragEventHandler, DragEventArgs>(h => (sender, e) => h(e), h => This.PreviewDragEnter += h, h => This.PreviewDragEnter -= h); }
        }

        public IObservable<DragEventArgs> PreviewDragOver
        {
            get { return Observable.FromEvent<DragEventHandler, DragEventArgs>(h => (sender, e) => h(e), h => This.PreviewDragOver += h, h => This.PreviewDragOver -= h); }
        }

        public IObservable<DragEventArgs> PreviewDragLeave
        {
            get { return Observable.FromEvent<DragEventHandler, DragEventArgs>(h => (sender, e) => h(e), h => This.PreviewDragLeave += h, h => This.PreviewDragLeave -= h); }
        }

        public IObservable<DragEventArgs> PreviewDrop
        {
            get { return Observable.FromEvent<DragEventHandler, DragEventArgs>(h => (sender, e) => h(e), h => This.PreviewDrop += h, h => This.PreviewDrop -= h); }
        }

        public IObservable<EventArgs> LayoutUpdated
        {
            get { return Observable.FromEvent<EventHandler, EventArgs>(h => (sender, e) => h(e), h => This.LayoutUpdated += h, h => This.LayoutUpdated -= h); }
        }
    }

    public class FrameworkElementEvents : UIElementEvents
    {
        readonly FrameworkElement This;

        public FrameworkElementEvents(FrameworkElement This)
            : base(This)
        {
            this.This = This;
        }

        public IObservable<SizeChangedEventArgs> SizeChanged
        {
            get { return Observable.FromEvent<SizeChangedEventHandler, SizeChangedEventArgs>(h => (sender, e) => h(e), h => This.SizeChanged += h, h => This.SizeChanged -= h); }
        }
    }

    public class ControlEvents : FrameworkElementEvents
    {
        readonly Control This;

        public ControlEvents(Control This)
            : base(This)
        {
            this.This = This;
        }

        public IObservable<MouseButtonEventArgs> MouseDoubleClick
        {
            get { return Observable.FromEvent<MouseButtonEventHandler, MouseButtonEventArgs>(h => (sender, e) => h(e), h => This.MouseDoubleClick += h, h => This.MouseDoubleClick -= h); }
        }
    }

    public class WindowEvents : ControlEvents
    {
        readonly Window This;

        public WindowEvents(Window This)
            : base(This)
        {
            this.This = This;
        }

        public IObservable<EventArgs> LocationChanged
        {
            get { return Observable.FromEvent<EventHandler, EventArgs>(h => (sender, e) => h(e), h => This.LocationChanged += h, h => This.LocationChanged -= h); }
        }
    }

    public class ThumbEvents : ControlEvents
    {
        readonly Thumb This;

        public ThumbEvents(Thumb This)
            : base(This)
        {
            this.This = This;
        }

        public IObservable<DragStartedEventArgs> DragStarted
        {
            get { return Observable.FromEvent<DragStartedEventHandler, DragStartedEventArgs>(h => (sender, e) => h(e), h => This.DragStarted += h, h => This.DragStarted -= h); }
        }

        public IObservable<DragDeltaEventArgs> DragDelta
        {
            get { return Observable.FromEvent<DragDeltaEventHandler, DragDeltaEventArgs>(h => (sender, e) => h(e), h => This.DragDelta += h, h => This.DragDelta -= h); }
        }

        public IObservable<DragCompletedEventArgs> DragCompleted
        {
            get { return Observable.FromEvent<DragCompletedEventHandler, DragCompletedEventArgs>(h => (sender, e) => h(e), h => This.DragCompleted += h, h => This.DragCompleted -= h); }
        }
    }

    public class ButtonBaseEvents : ControlEvents
    {
        readonly ButtonBase This;

        public ButtonBaseEvents(ButtonBase This)
            : base(This)
        {
            this.This = This;
        }

        public IObservable<RoutedEventArgs> Click
        {
            get { return Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(h => (sender, e) => h(e), h => This.Click += h, h => This.Click -= h); }
        }
    }

    public class TextBoxBaseEvents : ControlEvents
    {
        readonly TextBoxBase This;

        public TextBoxBaseEvents(TextBoxBase This)
            : base(This)
        {
            this.This = This;
        }

        public IObservable<TextChangedEventArgs> TextChanged
        {
            get { return Observable.FromEvent<TextChangedEventHandler, TextChangedEventArgs>(h => (sender, e) => h(e), h => This.TextChanged += h, h => This.TextChanged -= h); }
        }
    }
}
