using System.Windows;
using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// The views' main action button. While ShowSpinner is true (the action runs) a moving
    /// progress strip is shown along its bottom edge.
    /// </summary>
    public class OcticonCircleButton : OcticonButton
    {
        public static readonly DependencyProperty ShowSpinnerProperty = DependencyProperty.Register(
            "ShowSpinner", typeof(bool), typeof(OcticonCircleButton),
            new PropertyMetadata(false, (d, e) => ((OcticonCircleButton)d).UpdateSpinner()));

        readonly ProgressBar spinner = new ProgressBar
        {
            IsIndeterminate = true,
            Height = 3,
            VerticalAlignment = VerticalAlignment.Bottom,
        };

        public OcticonCircleButton()
        {
            OverlayAdorner.Attach(this, spinner);
            UpdateSpinner();
        }

        public bool ShowSpinner
        {
            get { return (bool)GetValue(ShowSpinnerProperty); }
            set { SetValue(ShowSpinnerProperty, value); }
        }

        void UpdateSpinner()
        {
            spinner.Visibility = ShowSpinner ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
