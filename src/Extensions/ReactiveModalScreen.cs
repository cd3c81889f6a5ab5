/*
 * A screen shown as a modal view: cancelling or closing deactivates it and asks its parent shell,
 * cast to IModalShell, to hide the modal view.
 */
namespace GitHub.Extensions
{
    using GitHub.ViewModels;
    using System;

    public class ReactiveModalScreen : ReactiveScreen, IModalScreen
    {
        public ReactiveModalScreen() : this(null)
        {
        }

        public ReactiveModalScreen(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            ShowBackButton = true;
        }

        public bool ShowBackButton { get; set; }

        public virtual void Cancel()
        {
            TryClose(false);
        }

        public override void TryClose(bool? dialogResult)
        {
            // Without a parent shell there is nothing to hide, so the close request is ignored,
            // and the dialog result is not used either way.
            if (ParentShell == null)
                return;

            ((global::Caliburn.Micro.IDeactivate)this).Deactivate(true);
            ((IModalShell)ParentShell).HideModalView();
        }
    }
}
