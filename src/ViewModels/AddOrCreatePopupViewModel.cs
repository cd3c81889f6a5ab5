/*
 * Manages a repository popup that hosts three child view models, one each for browsing, creating
 * and adding local repositories. The IsShowing flag drives most of the behaviour. The browse child
 * is shown only while the popup is showing with the clone tab selected. Hiding the popup resets
 * the create and add children. While the view is activated and the popup is showing, an unhandled
 * Escape key from the message bus hides it. Commands open the popup on a given tab by setting that
 * tab's flag before IsShowing.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using GitHub.Helpers;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The shared creation policy makes MEF give every importer the same instance, so the tab and
    /// visibility flags persist from one showing to the next.
    /// </summary>
    [Export(typeof(IAddOrCreatePopupViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddOrCreatePopupViewModel : ReactiveObject, IAddOrCreatePopupViewModel
    {
        IBrowseRepositoriesViewModel browseRepositoriesViewModel;
        ICreateNewRepositoryViewModel createRepositoryViewModel;
        IAddLocalRepositoryViewModel addRepositoryViewModel;
        bool isShowing;
        bool isCloneTabSelected;
        bool isCreateTabSelected;

        public IBrowseRepositoriesViewModel BrowseRepositoriesViewModel
        {
            get { return browseRepositoriesViewModel; }
            private set { this.RaiseAndSetIfChanged(ref browseRepositoriesViewModel, value); }
        }

        public ICreateNewRepositoryViewModel CreateRepositoryViewModel
        {
            get { return createRepositoryViewModel; }
            private set { this.RaiseAndSetIfChanged(ref createRepositoryViewModel, value); }
        }

        public IAddLocalRepositoryViewModel AddRepositoryViewModel
        {
            get { return addRepositoryViewModel; }
            private set { this.RaiseAndSetIfChanged(ref addRepositoryViewModel, value); }
        }

        /// <summary>
        /// IsShowing is the hub: the browse child's visibility, the child resets and the Escape
        /// listener all observe it.
        /// </summary>
        public bool IsShowing
        {
            get { return isShowing; }
            set { this.RaiseAndSetIfChanged(ref isShowing, value); }
        }

        public bool IsCloneTabSelected
        {
            get { return isCloneTabSelected; }
            set { this.RaiseAndSetIfChanged(ref isCloneTabSelected, value); } 
        }

        public bool IsCreateTabSelected
        {
            get { return isCreateTabSelected; }
            set { this.RaiseAndSetIfChanged(ref isCreateTabSelected, value); }
        }

        /// <summary>
        /// Runs the create child's own Reset command and completes when that command's ExecuteAsync
        /// observable does.
        /// </summary>
        public ReactiveCommand<Unit> ResetCreateRepositoryViewCommand { get; private set; }

        public ReactiveCommand<Unit> ShowWithCreateTabCommand { get; private set; }

        /// <summary>
        /// These commands carry no result; their side effects are attached through Subscribe in the
        /// constructor.
        /// </summary>
        public ReactiveCommand<object> ShowWithBrowseTabCommand { get; private set; }

        public ReactiveCommand<object> HideCommand { get; private set; }

        public ViewModelActivator Activator { get; protected set; }

        [ImportingConstructor]
        public AddOrCreatePopupViewModel(
            IAddLocalRepositoryViewModel addLocalRepositoryViewModel,
            ICreateNewRepositoryViewModel createNewRepositoryView,
            IBrowseRepositoriesViewModel browseRepositoriesViewModel)
        {
            Ensure.ArgumentNotNull(addLocalRepositoryViewModel, "addLocalRepositoryViewModel");
            Ensure.ArgumentNotNull(createNewRepositoryView, "createNewRepositoryView");
            Ensure.ArgumentNotNull(browseRepositoriesViewModel, "browseRepositoriesViewModel");

            // The children must be assigned before the WhenAny subscription below, because its
            // callback reads BrowseRepositoriesViewModel.
            BrowseRepositoriesViewModel = browseRepositoriesViewModel;
            CreateRepositoryViewModel = createNewRepositoryView;
            AddRepositoryViewModel = addLocalRepositoryViewModel;

            // If clone is showing, then we make sure that Browse is showing. If not we make sure that Browse is hidden.
            this.WhenAny(x => x.IsShowing, x => x.IsCloneTabSelected, (x, y) => x.Value && y.Value)
                .Subscribe(x => BrowseRepositoriesViewModel.IsShowing = x);

            // Reset repository view to discard any changes made by the user if they
            // cancel the repository creation process before the creation has started
            ResetCreateRepositoryViewCommand = ReactiveCommand.CreateAsyncObservable(x => createNewRepositoryView.Reset.ExecuteAsync());

            ShowWithBrowseTabCommand = ReactiveCommand.Create();
            ShowWithBrowseTabCommand.Subscribe(_ =>
            {
                IsCloneTabSelected = true;
                IsShowing = true;
            });

            // Defer runs the flag changes on each execution rather than once, when the command is
            // built.
            ShowWithCreateTabCommand = ReactiveCommand.CreateAsyncObservable(x => Observable.Defer(() =>
            {
                IsCreateTabSelected = true;
                IsShowing = true;
                return Observable.Return(Unit.Default);
            }));

            HideCommand = ReactiveCommand.Create();
            HideCommand.Subscribe(x => { IsShowing = false; });
            
            // WhenAny emits the current value on subscription, and IsShowing starts false, so both
            // child resets are invoked here during construction if their commands can execute.
            var hidden = this.WhenAny(x => x.IsShowing, x => x.Value).Where(x => !x);
            hidden.InvokeCommand(this, x => x.CreateRepositoryViewModel.Reset);
            hidden.InvokeCommand(this, x => x.AddRepositoryViewModel.Reset);

            // The create tab is the default; the clone flag stays false, so the browse child
            // remains hidden until ShowWithBrowseTabCommand runs.
            IsCreateTabSelected = true;

            Activator = new ViewModelActivator();
            // The Escape subscription lives only while the view is activated; passing it to d
            // disposes it on deactivation.
            this.WhenActivated(d =>
            {
                // Switch drops the previous key stream on every change, so key events are listened
                // to only while showing and are ignored once hidden.
                d(this.WhenAny(vm => vm.IsShowing, prop => prop.Value)
                    .Select(showing => showing ? MessageBus.Current.Listen<KeyEventArgs>() : Observable.Empty<KeyEventArgs>())
                    .Switch()
                    .Where(keyEvent => keyEvent.Key == Key.Escape && !keyEvent.Handled)
                    .Subscribe(keyEvent =>
                    {
                        HideCommand.Execute(null);
                        // Marking the event handled keeps other listeners that check Handled from
                        // also reacting to the same Escape press.
                        keyEvent.Handled = true;
                    }));
            });
        }
    }
}
