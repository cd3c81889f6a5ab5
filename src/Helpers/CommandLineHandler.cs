using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using GitHub.AppStartup;
using GitHub.Extensions;
using GitHub.IO;
using GitHub.Helpers;
using GitHub.Primitives;
using GitHub.Services;
using ReactiveUI;

namespace GitHub.Helpers
{
    /// <summary>
    /// Shared part. Dependencies are Lazy so they are only composed when arguments actually need
    /// them.
    /// </summary>
    [Export(typeof(ICommandLineHandler)), PartCreationPolicy(CreationPolicy.Shared)]
    public class CommandLineHandler : ICommandLineHandler
    {
        public const string RepositoryToClonePrefix = "RepositoryToClone";
        public const string RepositoryToOpenPrefix = "RepositoryToOpen";
        const string openRepoCommand = "openRepo";
        const string protocolHandler = "github-windows://";

        readonly Lazy<IEnvironment> environment;
        readonly Lazy<ICommandHandler> handler;
        readonly Lazy<IMessageBus> messageBus;
        readonly Lazy<IAppInstanceCommunicator> instanceCommunicator;

        [ImportingConstructor]
        public CommandLineHandler(Lazy<ICommandHandler> handler,
            Lazy<IEnvironment> environment, Lazy<IMessageBus> messageBus, Lazy<IAppInstanceCommunicator> instanceCommunicator)
        {
            Ensure.ArgumentNotNull(handler, nameof(handler));
            Ensure.ArgumentNotNull(environment, nameof(environment));
            Ensure.ArgumentNotNull(messageBus, nameof(messageBus));
            Ensure.ArgumentNotNull(instanceCommunicator, nameof(instanceCommunicator));

            this.handler = handler;
            this.environment = environment;
            this.messageBus = messageBus;
            this.instanceCommunicator = instanceCommunicator;
        }

        public void Handle()
        {
            // args[0] is always the full path to file being executed, so it is skipped.
            var args = (Environment.GetCommandLineArgs() ?? new string[0]).Skip(1).ToList();

            log.Info("Parsing command line arguments:" + String.Join(System.Environment.NewLine, args));

            // If there's a URL protocol handler argument, don't attempt
            // to process any other arguments, because we're just activating the app.
            // There can be two arguments passed when the app updates: /squirrel and /restarted.true
            if (args.Any(IsUrlProtocolArgument))
            {
                // For a protocol activation, only the -u= argument should remain after dropping
                // /restarted and --cd=. Any remaining extra argument pushes the count over one
                // and the whole command line is ignored.
                var arguments = args.Where(arg => !arg.Equals("/restarted", StringComparison.OrdinalIgnoreCase) && !arg.StartsWith("--cd=", StringComparison.OrdinalIgnoreCase)).ToList();
                if (arguments.Count > 1)
                {
                    log.Warn(CultureInfo.InvariantCulture, "Attempting to clone URL but '{0}' arguments were passed.", arguments.Count);
                    return;
                }

                args = arguments;
            }

            Handle(args);
        }

        internal void Handle(IList<string> args)
        {
            if (args != null)
            { 
                // The options write their results into the shared CommandHandler, which is read
                // below.
                var options = CommandLineOptions.GetCommandLineOptions(CommandHandler);

                var unhandled = options.Parse(args)
                    .Where(arg => !string.Equals(arg, "/restarted", StringComparison.OrdinalIgnoreCase))
                    .ToList();

                log.Info("Unprocessed args: " + String.Join(System.Environment.NewLine, unhandled));

                // if unprocessed args exist, assume they are a repo path
                if (unhandled.Count == 1 && CommandHandler.RepositoryToOpen == null)
                {
                    unhandled[0] = "--p=" + unhandled[0];
                    options.Parse(unhandled);
                }
            }

            // A clone URL wins over a path to open. The "RepositoryToClone:" prefix text must
            // match the handler keys below.
            var vmArgs = CommandHandler.RepoUrlToClone != null ? "RepositoryToClone:" + (string)CommandHandler.RepoUrlToClone :
                         CommandHandler.RepositoryToOpen != null ? "RepositoryToOpen:" + CommandHandler.RepositoryToOpen : null;

            var handlers = new Dictionary<string, Action<string>>
                {
                    {RepositoryToClonePrefix, SignalRepoToClone},
                    {RepositoryToOpenPrefix, SignalRepositoryToOpen},
                };

            // Returns true when another instance received the message. That instance handles the
            // request and this one quits; otherwise this process becomes the listener.
            if (InstanceCommunicator.SendMessageOrListenForMessagesIfMasterInstance(vmArgs, handlers))
            {
                // just a quick check to see if we were sent a message and need to quit
                // if this is the case, Environment.Exit will be called to stop processing further command line args we don't need to process
                Environment.Exit(0);
            }
        }

        static bool IsUrlProtocolArgument(string arg)
        {
            return arg.StartsWith("-u=", StringComparison.OrdinalIgnoreCase);
        }

        void SignalRepoToClone(string repoToClone)
        {
            log.Info(CultureInfo.InvariantCulture, "Another app instance has asked us to clone this repo: '{0}'", repoToClone);
            MessageBus.SendMessage(repoToClone, RepositoryToClonePrefix);
        }

        void SignalRepositoryToOpen(string pathToRepository)
        {
            log.Info(CultureInfo.InvariantCulture, "Another app instance has asked us to open this repo: '{0}'", pathToRepository);
            MessageBus.SendMessage(pathToRepository, RepositoryToOpenPrefix);
        }

        IMessageBus MessageBus { get { return messageBus.Value; } }
        IEnvironment Environment { get { return environment.Value; } }
        IAppInstanceCommunicator InstanceCommunicator { get { return instanceCommunicator.Value; } }
        ICommandHandler CommandHandler { get { return handler.Value; } }

        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
