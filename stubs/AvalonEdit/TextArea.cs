// Stand-in for AvalonEdit's TextArea, Caret, input handlers and AbstractMargin (ICSharpCode.AvalonEdit.Editing; AvalonEdit
// for WPF is not served here). The text area lays out its left margins, then the TextView, side by side at full height.
// There is no caret or selection to paint and no key handling: the look a caller sets for them is only kept.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : FrameworkElement
    {
        readonly DockPanel panel = new DockPanel();

        public TextArea()
        {
            TextView = new TextView();
            Caret = new Caret();
            DefaultInputHandler = new TextAreaDefaultInputHandler();
            LeftMargins = new ObservableCollection<UIElement>();
            LeftMargins.CollectionChanged += OnLeftMarginsChanged;
            panel.Children.Add(TextView);
            AddVisualChild(panel);
        }

        public TextView TextView { get; }

        public ObservableCollection<UIElement> LeftMargins { get; }

        public Caret Caret { get; }

        public TextAreaDefaultInputHandler DefaultInputHandler { get; }

        public double SelectionCornerRadius { get; set; }

        public Brush SelectionBrush { get; set; }

        public Pen SelectionBorder { get; set; }

        public Brush SelectionForeground { get; set; }

        void OnLeftMarginsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            panel.Children.Clear();
            foreach (var margin in LeftMargins)
            {
                DockPanel.SetDock(margin, Dock.Left);
                panel.Children.Add(margin);
                var abstractMargin = margin as AbstractMargin;
                if (abstractMargin != null)
                    abstractMargin.TextView = TextView;
            }
            panel.Children.Add(TextView);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return panel;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            panel.Measure(availableSize);
            return panel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            panel.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }

    public sealed class Caret
    {
        internal Caret()
        {
        }

        public Brush CaretBrush { get; set; }
    }

    public sealed class TextAreaDefaultInputHandler
    {
        internal TextAreaDefaultInputHandler()
        {
            CaretNavigation = new TextAreaInputHandler();
        }

        public TextAreaInputHandler CaretNavigation { get; }
    }

    public sealed class TextAreaInputHandler
    {
        internal TextAreaInputHandler()
        {
            InputBindings = new InputBindingCollection();
        }

        public InputBindingCollection InputBindings { get; }
    }

    /// <summary>
    /// A margin beside the text. Adding it to TextArea.LeftMargins connects it to the TextView, and it is redrawn
    /// whenever the view lays out its lines again.
    /// </summary>
    public abstract class AbstractMargin : FrameworkElement
    {
        TextView textView;

        public TextView TextView
        {
            get { return textView; }
            internal set
            {
                if (textView != null)
                    textView.VisualLinesChanged -= OnVisualLinesChanged;
                textView = value;
                textView.VisualLinesChanged += OnVisualLinesChanged;
            }
        }

        void OnVisualLinesChanged(object sender, EventArgs e)
        {
            InvalidateVisual();
        }
    }
}
