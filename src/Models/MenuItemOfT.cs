/*
 * Adapts a ReactiveCommand into a menu entry: the header observable feeds Name, the command's
 * CanExecuteObservable feeds IsEnabled, and Execute runs the command with a null parameter.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Globalization;
using GitHub.Helpers;

namespace GitHub.Models
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class MenuItem<T> : MenuItem
    {
        readonly ObservableAsPropertyHelper<bool> isEnabled;
        readonly ObservableAsPropertyHelper<string> name;

        /// <summary>
        /// Wraps a fixed header in a one-value observable so both constructors share the same
        /// setup.
        /// </summary>
        public MenuItem(string header, ReactiveCommand<T> command)
            : this(Observable.Return(header), command)
        {
        }

        public MenuItem(IObservable<string> header, ReactiveCommand<T> command)
        {
            Ensure.ArgumentNotNull(header, "header");
            Ensure.ArgumentNotNull(command, "command");

            name = header.ToProperty(this, x => x.Name);
            Command = command;
            // Each value the command emits is relayed as Unit.Default through onInvoked, hiding
            // the command's result.
            command.Subscribe(_ => onInvoked.OnNext(Unit.Default));

            // Seeds IsEnabled with the current CanExecute(null) result so it is correct before the
            // observable emits.
            isEnabled = this.WhenAnyObservable(x => x.Command.CanExecuteObservable)
                .ToProperty(this, x => x.IsEnabled, Command != null && Command.CanExecute(null));
        }

        public ReactiveCommand<T> Command { get; private set; }

        public override bool IsEnabled { get { return isEnabled.Value; } }

        public override string Name { get { return name.Value; } }

        internal string DebuggerDisplay
        {
            get { return String.Format(CultureInfo.InvariantCulture, "MenuItem - Name: {0}, IsEnabled: {1}", Name, IsEnabled); }
        }

        public override void Execute()
        {
            Command.Execute(null);
        }
    }
}
