/*
 * Shows a MenuViewModel's items in a list box whose selection follows the mouse. The control takes
 * keyboard focus when it becomes visible. It colours an arrow according to whether the first row
 * is selected. MenuItemDataTemplateSelector picks a divider or normal item template from the
 * Resources of the enclosing ListBox. Bindings are created in WhenActivated and disposed through d
 * on deactivation.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GitHub.UI;
using GitHub.ViewModels;
using ReactiveUI;
using GitHub.Models;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// The main user control for displaying the popup menu
    /// </summary>
    public partial class PopupMenuView : IViewFor<MenuViewModel>
    {
        #region private properties

        /// <summary>
        /// Backing store for ViewModel, defaulting to null until DataContext or the IViewFor setter
        /// supplies a MenuViewModel.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel",
                typeof(MenuViewModel),
                typeof(PopupMenuView),
                new PropertyMetadata(null));

        /// <summary>
        /// Handles the MouseMove event of the ListBox and selects the row under the mouse cursor.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        void ListBoxMouseMove(object sender, MouseEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb == null) return;
            // Walks up from the element actually under the pointer to its row container, so
            // hovering over a row's inner text still finds the row, while gaps outside any row
            // leave the selection unchanged.
            var lbi = WpfHelper.FindVisualParent<ListBoxItem>(e.OriginalSource as DependencyObject);
            if (lbi == null) return;
            // Hovering the third row sets SelectedIndex to 2, and the two-way SelectedItem binding
            // then carries that choice to the view model.
            lb.SelectedIndex = lb.ItemContainerGenerator.IndexFromContainer(lbi);
        }

        #endregion private properties

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the PopupMenuView class.
        /// </summary>
        public PopupMenuView()
        {
            InitializeComponent();
            
            // Keep the ViewModel in step with the DataContext.
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as MenuViewModel;

            // Focus is only taken on becoming visible, not when hidden, so keystrokes reach the
            // menu each time it appears.
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible)
                {
                    Keyboard.Focus(this);
                }
            };

            this.WhenActivated(d =>
            {
                // The selection brush is used only for index 0, and any other index, including -1
                // for no selection, gives the default background brush.
                d(this.WhenAny(x => x.MenuItemsListBox.SelectedIndex, x => x.Value)
                    .Select(ix => ix == 0 ? GitHubBrushes.GHBoxActiveSelectionBackgroundBrush : GitHubBrushes.DefaultBackgroundBrush)
                    .BindTo(this, x => x.arrow.Fill));
                d(this.OneWayBind(ViewModel, menu => menu.MenuItems.Items, v => v.MenuItemsListBox.ItemsSource));
                // Two-way binding, so mouse-driven selection writes back to MenuItems.SelectedItem
                // and view model changes move the list box selection.
                d(this.Bind(ViewModel, menu => menu.MenuItems.SelectedItem, v => v.MenuItemsListBox.SelectedItem));
            });
        }
        #endregion

        /// <summary>
        /// Gets or sets the current view model
        /// </summary>
        public MenuViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as MenuViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object ReactiveUI.IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as MenuViewModel; }
        }
    }

    /// <summary>
    /// Chooses each menu row's template by item type, looking templates up by key rather than by a
    /// DataType.
    /// </summary>
    public class MenuItemDataTemplateSelector: DataTemplateSelector
    {
        /// <summary>
        /// Climbs the visual tree from the row container until it reaches a ListBox, and returns
        /// null if the root is reached first.
        /// </summary>
        private static ListBox FindParentListBox(DependencyObject current)
        {
            while (current != null)
            {
                var listBox = current as ListBox;
                if (listBox != null)
                {
                    return listBox;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// DividerMenuItem items get the DividerDataTemplate resource and all other items get
        /// MenuItemDataTemplate, both from the nearest ListBox's own Resources, and a resource that
        /// is not a DataTemplate yields null through the as-cast.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var parent = FindParentListBox(container);

            var divider = item as DividerMenuItem;
            if (divider != null)
            {
                return parent.Resources["DividerDataTemplate"] as DataTemplate;
            }
            return parent.Resources["MenuItemDataTemplate"] as DataTemplate;
        }
    }
}
