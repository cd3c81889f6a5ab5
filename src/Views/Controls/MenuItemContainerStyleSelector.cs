/*
 * Chooses each menu ListBox entry's style from that ListBox's own resources: DividerMenuItem
 * entries get the divider style, and all other items get the ordinary item style.
 */
using System.Windows;
using System.Windows.Controls;
using GitHub.Models;

namespace GitHub.Views.Controls
{
    public class MenuItemContainerStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // This is null unless the container belongs to a ListBox.
            var itemsControl = ItemsControl.ItemsControlFromItemContainer(container) as ListBox;
            var dividerType = item as DividerMenuItem;
            if (dividerType != null)
                return itemsControl.Resources["GitHubMenuListBoxDivider"] as Style;

            return itemsControl.Resources["GitHubMenuListBoxItem"] as Style;
        }
    }
}
