using System;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    /// <summary>
    /// A recovery option shown as a button with an octicon, named as in the octicon set ("check",
    /// "x", "trashcan").
    /// </summary>
    public class RecoveryCommandWithIcon : RecoveryCommand
    {
        public RecoveryCommandWithIcon(string commandName, string icon, Func<object, RecoveryOptionResult> handler = null)
            : base(commandName, handler)
        {
            Icon = icon;
        }

        public string Icon { get; private set; }
    }
}
