/*
 * Renders one commit row. It adopts the data context as the commit view model and turns the commit
 * message into WPF inlines for the message text. It also binds the avatar into an image. All of
 * this is set up on activation and torn down on deactivation.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GitHub.Extensions;
using GitHub.ViewModels;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for CommitListItem.xaml
    /// </summary>
    public partial class CommitListItem : UserControl, IViewFor<ICommitViewModel>
    {
        public CommitListItem()
        {
            InitializeComponent();
            this.DataContextChanged += (s, e) => { ViewModel = e.NewValue as ICommitViewModel; };
            this.WhenActivated(d => {
                // A new converter is created on each activation and used for every message change
                // until deactivation.
                var converter = new TextToInlinesConverter();

                // Each change of MessageModel runs through the converter with the invariant
                // culture, and the result goes into the message text's inline collection.
                d(this.WhenAny(v => v.ViewModel.MessageModel, x => x.Value)
                    .Select(x => converter.Convert(x, typeof(System.Collections.Generic.IEnumerable<Inline>), null, CultureInfo.InvariantCulture))
                    .BindTo(this, v => v.messageText.InlineCollection));

                d(this.OneWayBind(ViewModel, vm => vm.Avatar, v => v.avatarImage.Source));

                // On deactivation the image source is set to null, so the row no longer holds the
                // previous avatar.
                d(Disposable.Create(() => { avatarImage.Source = null; }));
            });
        }

        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register("ViewModel", typeof(ICommitViewModel), typeof(CommitListItem), new PropertyMetadata(null));

        public ICommitViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as ICommitViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as ICommitViewModel; }
        }
    }
}
