using System;
using GitHub.Models;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The gear menu of the dashboard: each item opens one of the shell's screens.
    /// </summary>
    public class OptionsMenu : MenuViewModel
    {
        public OptionsMenu(IShellViewModel shell)
        {
            Ensure.ArgumentNotNull(shell, "shell");

            MenuItems.Items.Add(MenuItem.Create("About", shell.ShowAbout));
            MenuItems.Items.Add(new MenuItem<object>("Check for updates", shell.ShowSoftwareUpdate));
            MenuItems.Items.Add(MenuItem.Create("Options", shell.ShowOptions));
            MenuItems.Items.Add(MenuItem.Create("Log in", shell.ShowLoginView));
            MenuItems.Items.Add(new DividerMenuItem());
            MenuItems.Items.Add(MenuItem.Create("Add the tutorial repository", _ => shell.AddTutorialRepository()));
        }
    }
}
