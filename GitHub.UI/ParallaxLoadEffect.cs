using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GitHub.UI
{
    public static class ParallaxLoadEffect
    {
        /// <summary>
        /// When the view is loaded (or now, if it already is), the elements of each layer fade in
        /// while sliding in from the right; later layers start further out and so move faster.
        /// A null layer is skipped. By default this happens on the first load only; with
        /// everyLoad it happens each time the view is loaded again.
        /// </summary>
        public static void UseParallaxLoadEffect(this FrameworkElement view,
            IEnumerable<FrameworkElement> layer1,
            IEnumerable<FrameworkElement> layer2,
            IEnumerable<FrameworkElement> layer3,
            bool everyLoad = false)
        {
            var layers = new[] { layer1, layer2, layer3 };
            if (view.IsLoaded)
                Animate(layers);

            if (everyLoad)
            {
                view.Loaded += (s, e) => Animate(layers);
            }
            else if (!view.IsLoaded)
            {
                RoutedEventHandler once = null;
                once = (s, e) =>
                {
                    view.Loaded -= once;
                    Animate(layers);
                };
                view.Loaded += once;
            }
        }

        static void Animate(IEnumerable<FrameworkElement>[] layers)
        {
            for (var i = 0; i < layers.Length; i++)
            {
                if (layers[i] == null)
                    continue;

                var offset = 20.0 * (i + 1);
                var duration = new Duration(TimeSpan.FromMilliseconds(400));
                foreach (var element in layers[i])
                {
                    var slide = new TranslateTransform(offset, 0);
                    element.RenderTransform = slide;
                    slide.BeginAnimation(TranslateTransform.XProperty,
                        new DoubleAnimation(offset, 0, duration) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });
                    element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, duration));
                }
            }
        }
    }
}
