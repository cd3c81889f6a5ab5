using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace GitHub.UI
{
    /// <summary>
    /// Shows one element over another (a prompt text, a spinner, a notification bubble) without
    /// changing the adorned control's template. The overlay lets mouse input through.
    /// </summary>
    sealed class OverlayAdorner : Adorner
    {
        readonly UIElement child;

        OverlayAdorner(UIElement adornedElement, UIElement child) : base(adornedElement)
        {
            this.child = child;
            IsHitTestVisible = false;
            AddVisualChild(child);
            // The adorner layer would otherwise keep showing it over a hidden element.
            SetBinding(VisibilityProperty, new Binding("IsVisible") { Source = adornedElement, Converter = new BooleanToVisibilityConverter() });
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            child.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// Puts child over element whenever element is loaded; an adorner layer exists only then.
        /// </summary>
        public static void Attach(FrameworkElement element, UIElement child)
        {
            var adorner = new OverlayAdorner(element, child);
            AdornerLayer layer = null;
            element.Loaded += (s, e) =>
            {
                if (layer != null)
                    return;
                layer = AdornerLayer.GetAdornerLayer(element);
                if (layer != null)
                    layer.Add(adorner);
            };
            element.Unloaded += (s, e) =>
            {
                if (layer == null)
                    return;
                layer.Remove(adorner);
                layer = null;
            };
        }
    }
}
