/*
 * A WPF tab that shows a repository's attributes file through an AttributesFileViewModel. While
 * IsLoading is true, only the line-ending scan panel is visible. Afterwards, either the editable
 * attributes text or a panel offering to add recommended attributes is shown, depending on
 * HasGitAttributes. ViewModel is backed by a dependency property, so it can also be set through
 * WPF binding.
 */
using System;
using ReactiveUI;
using ReactiveUI.Xaml;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using GitHub.ViewModels;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for RepositoryAttributesTab.xaml
    /// </summary>
    public partial class RepositoryAttributesTab : UserControl, IViewFor<AttributesFileViewModel>
    {
        public AttributesFileViewModel ViewModel
        {
            get { return (AttributesFileViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as AttributesFileViewModel; }
        }

        /// <summary>
        /// This is registered without metadata, so the default is null until a view model is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(AttributesFileViewModel), typeof(RepositoryAttributesTab));

        public RepositoryAttributesTab()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                // This converter inverts the boolean mapping, showing the element for false and
                // collapsing it for true. The grid therefore hides while loading, and the
                // empty-file panel hides once attributes exist.
                Func<bool, Visibility> toVisibilityInverse = b => b ? Visibility.Collapsed : Visibility.Visible;
                d(this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.scanningLineEndingsPanel.Visibility));
                d(this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.attributesFileGrid.Visibility, toVisibilityInverse));
                d(this.OneWayBind(ViewModel, vm => vm.HasGitAttributes, v => v.gitAttributesTextBox.Visibility));
                // This binding is two-way, so text typed into the box is written back to
                // GitAttributes.
                d(this.Bind(ViewModel, vm => vm.GitAttributes, v => v.gitAttributesTextBox.Text));
                d(this.OneWayBind(ViewModel, vm => vm.HasGitAttributes, v => v.noAttributesFilePanel.Visibility, toVisibilityInverse));
                d(this.BindCommand(ViewModel, vm => vm.AddRecommendedGitAttributes, v => v.addAttributesFile));
                d(this.BindCommand(ViewModel, vm => vm.ViewHelp, v => v.getHelp));
            });
        }
    }
}
