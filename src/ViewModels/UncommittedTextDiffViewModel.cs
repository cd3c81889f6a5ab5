/*
 * Tracks the include flag of each line in a text diff and sums them up. UpdateIncludeFlag emits
 * true, false or null (mixed) on RecalculateInclude and sets IsPartiallySelected. When the model
 * is replaced, choices carry over to matching lines and the summary is recomputed before
 * RedrawMargin fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.RepositoryConnections;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.ViewModels
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class UncommittedTextDiffViewModel : DiffViewModel<ITextFileDiff>, IUncommittedTextDiffViewModel
    {
        /// <summary>
        /// The value UpdateAllLines requested while no lines were loaded. It is applied to the next
        /// model's editable lines, then cleared.
        /// </summary>
        bool? initialValue;
        bool isPartiallySelected;
        List<DiffLine> lines;
        readonly Subject<bool?> recalculateInclude = new Subject<bool?>();
        readonly Subject<Unit> redrawMargin = new Subject<Unit>(); 

        public UncommittedTextDiffViewModel(ITextFileDiff model) : base(model)
        {
            this.WhenAny(x => x.Model, x => x.Value)
                .Subscribe(x =>
                {
                    if (initialValue.HasValue)
                    {
                        var value = initialValue.Value;
                        foreach (var line in x.Lines.GetEditableLines())
                            line.Include = value;
                        initialValue = null;
                    }
                    Lines = x.Lines;
                });

            // Scan without a seed skips the first model, then passes the previous model's lines on
            // each change. Because this is registered after the subscription above, Lines already
            // holds the new lines when they are compared.
            this.WhenAny(x => x.Model, x => x.Value)
                .Scan((prev, cur) =>
                {
                    UpdateLineSelection(prev.Lines);
                    return cur;
                })
                .Subscribe();

            // Ignored while Lines is empty. Lines with no editable entries count as all included,
            // since All is true on an empty set.
            UpdateIncludeFlag = ReactiveCommand.Create();
            UpdateIncludeFlag
                .Where(_ => Lines.Count > 0)
                .Subscribe(_ =>
                {
                    var editableLines = Lines.GetEditableLines();
                    bool allIncluded = editableLines.All(x => x.Include);
                    if (allIncluded)
                    {
                        isPartiallySelected = false;
                        recalculateInclude.OnNext(true);
                        return;
                    }

                    bool allExcluded = editableLines.All(x => !x.Include);
                    if (allExcluded)
                    {
                        isPartiallySelected = false;
                        recalculateInclude.OnNext(false);
                        return;
                    }

                    isPartiallySelected = true;
                    recalculateInclude.OnNext(null);
                });
        }

        public List<DiffLine> Lines
        {
            get { return lines; }
            private set { this.RaiseAndSetIfChanged(ref lines, value); }
        }

        public ReactiveCommand<object> UpdateIncludeFlag { get; private set; }

        public bool IsPartiallySelected { get { return isPartiallySelected; } }

        public IObservable<bool?> RecalculateInclude { get { return recalculateInclude; } }
        public IObservable<Unit> RedrawMargin { get { return redrawMargin; } }

        /// <summary>
        /// Lines are paired by position only when both lists have the same count, and an equal pair
        /// keeps the old Include. For example, with 10 lines before and after and one line changed,
        /// the other nine keep their choices. Differing counts keep the new defaults.
        /// </summary>
        void UpdateLineSelection(IList<DiffLine> oldLines)
        {
            if (Lines.Count == oldLines.Count)
            {
                Lines = Lines.Zip(
                    oldLines,
                    (newLine, oldLine) =>
                    {
                        if (newLine.Equals(oldLine))
                        {
                            newLine.Include = oldLine.Include;
                        }
                        return newLine;
                    })
                    .ToList();
            }

            UpdateIncludeFlag.ExecuteAsync().Subscribe(x => redrawMargin.OnNext(Unit.Default));
        }

        /// <summary>
        /// With no lines yet, the value is stored until the next model arrives.
        /// </summary>
        public void UpdateAllLines(bool includeAllLines)
        {
            if (Lines.Count == 0)
            {
                initialValue = includeAllLines;
                return;
            }

            foreach (var line in Lines.GetEditableLines())
            {
                line.Include = includeAllLines;
            }
            redrawMargin.OnNext(Unit.Default);
        }

        public override IStageable GetStageable()
        {
            // A partial selection stages from the model; otherwise the base class decides.
            if (isPartiallySelected)
            {
                return new PartialFileToStage(Model);
            }
            return base.GetStageable();
        }
    }
}
