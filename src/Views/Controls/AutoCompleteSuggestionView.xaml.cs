/*
 * Renders one autocomplete suggestion as a name, a description and an optional image. The view
 * model's Image observable drives three things at once: the image source, whether the image is
 * visible, and the left margin of the text beside it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using GitHub.UI;
using ReactiveUI;
using System.Reactive.Linq;
using GitHub.UI.Helpers;
using GitHub.Services;
using GitHub.Extensions;
using NullGuard;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for AutoCompleteSuggestionView.xaml
    /// </summary>
    public partial class AutoCompleteSuggestionView : UserControl, IViewFor<AutoCompleteSuggestion>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(AutoCompleteSuggestion),
            typeof(AutoCompleteSuggestionView),
            new UIPropertyMetadata((_, __) => { }));

        public AutoCompleteSuggestionView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.name.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Description, v => v.description.Text));

                // Follows the Image observable of whichever ViewModel is current, switching to the
                // new one when ViewModel changes.
                var images = this.WhenAnyObservable(v => v.ViewModel.Image);
                // Null images are filtered out, so the last source stays set while the visibility
                // binding below hides it.
                d(images.WhereNotNull().BindTo(this, v => v.image.Source));
                // A bool is bound to Visibility here, which depends on the binding converting true
                // and false to visible and hidden states.
                d(images.Select(image => image != null).BindTo(this, v => v.image.Visibility));
                // With an image the text gets a left margin of 5, and without one it gets 0, so
                // the text does not leave a gap where the image would be.
                d(images.Select(image => image != null).Select(visible => new Thickness(visible ? 5 : 0, 0, 0, 0)).BindTo(this, v => v.suggestionText.Margin));
            });
        }

        public AutoCompleteSuggestion ViewModel
        {
            [return: AllowNull]
            get { return (AutoCompleteSuggestion)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A direct cast, so a value of another type throws instead of becoming null.
            set { ViewModel = (AutoCompleteSuggestion)value; }
        }
    }
}
