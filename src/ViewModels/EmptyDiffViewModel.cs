/*
 * Supplies the placeholder text for a diff whose file has no content, recomputing EmptyMessage
 * whenever the model's IsCommitted or ChangeType changes.
 */
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using GitHub.Helpers;
using GitHub.Models;


namespace GitHub.ViewModels
{
    public class EmptyDiffViewModel : DiffViewModel<IEmptyFileDiff>, IEmptyDiffViewModel
    {
        readonly ObservableAsPropertyHelper<string> emptyMessage;

        public EmptyDiffViewModel(IEmptyFileDiff model) : base(model)
        {
            emptyMessage = this.WhenAny(x => x.Model.IsCommitted, x => x.Model.ChangeType,
                (isCommitted, changeType) => GetEmptyMessage(isCommitted.Value, changeType.Value))
                .ToProperty(this, x => x.EmptyMessage);
        }

        public string EmptyMessage { get { return emptyMessage.Value; } }

        /// <summary>
        /// A committed change of type "modified" gives "File content unchanged"; an uncommitted
        /// file, or one of type "new", gives "This file is empty".
        /// </summary>
        static string GetEmptyMessage(bool isCommitted, string changeType)
        {
            return (isCommitted && changeType != "new") ? "File content unchanged" : "This file is empty";
        }
    }
}
