/*
 * Fixed branch model for previews; its property values never change, because nothing here raises
 * change notifications. The three-argument constructor gives it a name and a tip commit, while the
 * empty constructor leaves every property at its default.
 */
using System.Reactive;
using GitHub.Models;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.SampleData
{
    public class BranchModelDesigner : ReactiveObject, IBranchModel
    {
        public BranchModelDesigner()
        {
        }

        public BranchModelDesigner(string name, string tipMessage, string email)
        {
            Name = name;
            // The tip is a sample commit carrying only the given message and email.
            Tip = new CommitDesigner() { Message = tipMessage, Email = email };
            IsCreatingBranch = false;
        }

        public bool IsSelected { get; set; }
        /// <summary>
        /// Properties with private setters are never assigned here, so they stay false or null;
        /// TogglePublishStateCommand, for example, is null and can't be bound and run.
        /// </summary>
        public bool CanPublish { get; private set; }
        public bool CanTogglePublishState { get; private set; }
        public string Name { get; set; }
        public bool IsCreatingBranch { get; set; }
        public bool IsHead { get; set; }
        public bool IsPublished { get; private set; }
        public bool IsToBeCreated { get; set; }
        public IRepositoryModel Repository { get; set; }
        public bool IsDetachedHead { get; private set; }
        public bool IsPinned { get; set; }
        public bool HasLocal { get; private set; }
        public bool IsPlaceholder { get; private set; }
        public string CanonicalName { get; set; }
        public string RemoteCanonicalName { get; set; }
        public string PublishText { get; private set; }
        public string PublishButtonText { get; private set; }
        public string ToolTip { get; private set; }
        public ICommitModel Tip { get; set; }
        public IBranchesViewModel Parent { get; set; }
        public bool IsPublishing { get; set; }
        public ReactiveAsyncCommand TogglePublishStateCommand { get; private set; }
    }
}
