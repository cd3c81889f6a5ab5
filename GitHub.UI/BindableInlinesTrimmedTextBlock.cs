/*
 * Copies the elements of a bound sequence into the text block's Inlines each time the bound
 * property changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace GitHub.UI
{
    /// <summary>
    /// A trimmed text block whose inlines (runs, links, emoji images) can be bound through
    /// InlineCollection; TextBlock.Inlines itself is not bindable.
    /// </summary>
    public class BindableInlinesTrimmedTextBlock : TrimmedTextBlock
    {
        public static readonly DependencyProperty InlineCollectionProperty = DependencyProperty.Register(
            "InlineCollection", typeof(IEnumerable<Inline>), typeof(BindableInlinesTrimmedTextBlock),
            new PropertyMetadata(null, OnInlineCollectionChanged));

        public IEnumerable<Inline> InlineCollection
        {
            get { return (IEnumerable<Inline>)GetValue(InlineCollectionProperty); }
            set { SetValue(InlineCollectionProperty, value); }
        }

        static void OnInlineCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = (BindableInlinesTrimmedTextBlock)d;
            // Cleared first, so a new sequence replaces the old inlines instead of adding to them;
            // null, or a value that is not a sequence of Inline, leaves the block empty.
            textBlock.Inlines.Clear();
            var inlines = e.NewValue as IEnumerable<Inline>;
            if (inlines != null)
                textBlock.Inlines.AddRange(inlines);
        }
    }
}
