/*
 * View model for one server entry, identified by its API URL, with a command that removes the
 * matching repository host from the app's host collection. Equality and hash code use only the
 * URL, so two tiles for the same address compare equal.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels;
using NLog;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Models
{
    public class EnterpriseServerTileViewModel
    {
        public ReactiveAsyncCommand DeleteCommand { get; private set; }
        public Uri Url { get; private set; }

        public EnterpriseServerTileViewModel(Uri url, IAppContext appContext)
        {
            Ensure.ArgumentNotNull(appContext, "appContext");
            Ensure.ArgumentNotNull(url, "url");

            Url = url;
            AppContext = appContext;
            RepositoryHosts = appContext.Get<IRepositoryHostCollection>();

            DeleteCommand = new ReactiveAsyncCommand();
            // Defer calls Delete only when the command executes, not at registration. Errors from
            // it are shown as a delete-server failure message.
            DeleteCommand.RegisterAsyncObservable(x => Observable.Defer(Delete), ex =>
                {
                    StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.DeleteEnterpriseServerFailed);
                });
        }

        protected IAppContext AppContext { get; private set; }
        protected IRepositoryHostCollection RepositoryHosts { get; private set; }

        public IObservable<Unit> Delete()
        {
            // Finds the host whose API URI equals Url. With no match, nothing is removed and the
            // observable still completes.
            return Observable.Start(() =>
            {
                var host = RepositoryHosts.OnlyOrDefault(h => Url.Equals(h.Address.ApiUri));

                if (host != null)
                {
                    RepositoryHosts.Remove(host);
                }
            }, RxApp.DeferredScheduler);
        }

        public override bool Equals(object obj)
        {
            var enterpriseServerTileViewModel = obj as EnterpriseServerTileViewModel;
            // Url is checked for null in the constructor, so a null or other-type argument gives
            // false rather than throwing.
            return enterpriseServerTileViewModel != null && Url.Equals(enterpriseServerTileViewModel.Url);
        }

        public override int GetHashCode()
        {
            return Url.GetHashCode();
        }
    }
}
