using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GitHub.UI
{
    /// <summary>
    /// Draws an icon as one symbol glyph in the Foreground brush, scaled to the element's size
    /// (16x16 when no size is set).
    /// </summary>
    public class OcticonImage : FrameworkElement
    {
        const double DefaultSize = 16;

        /// <summary>
        /// An Icon with no entry here makes OnRender throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<Octicon, string> glyphs = new Dictionary<Octicon, string>
        {
            { Octicon.alert, "\u26A0" },
            { Octicon.desktop_download, "\u2913" },
            { Octicon.device_desktop, "\u25AD" },
            { Octicon.diff_added, "+" },
            { Octicon.diff_modified, "\u2022" },
            { Octicon.diff_removed, "\u2212" },
            { Octicon.diff_renamed, "\u2192" },
            { Octicon.@lock, "\u26BF" },
            { Octicon.question, "?" },
            { Octicon.repo, "\u25A4" },
            { Octicon.repo_create, "\u229E" },
            { Octicon.repo_forked, "\u2442" },
        };

        static readonly Typeface typeface = new Typeface("Segoe UI Symbol");

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(Octicon), typeof(OcticonImage),
            new FrameworkPropertyMetadata(Octicon.repo, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Shares TextElement.Foreground and inherits it, so the glyph takes the foreground set on
        /// an ancestor, as text does.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty = TextElement.ForegroundProperty.AddOwner(
            typeof(OcticonImage),
            new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));

        public Octicon Icon
        {
            get { return (Octicon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The available size is ignored. An explicit Width or Height is used, otherwise 16.
            return new Size(
                double.IsNaN(Width) ? DefaultSize : Width,
                double.IsNaN(Height) ? DefaultSize : Height);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = System.Math.Min(ActualWidth, ActualHeight);
            // Nothing is drawn at zero size, before arrange or when collapsed.
            if (size <= 0)
                return;

            // The em size is 90% of the smaller side, 14.4 for 16x16. PixelsPerDip makes the text
            // render for the element's DPI.
            var text = new FormattedText(glyphs[Icon], CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                typeface, size * 0.9, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // The glyph is centred in the element.
            drawingContext.DrawText(text, new Point((ActualWidth - text.Width) / 2, (ActualHeight - text.Height) / 2));
        }
    }
}
