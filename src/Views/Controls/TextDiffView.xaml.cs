/*
 * Shows a view model's diff lines in an AvalonEdit editor that is built lazily and added to
 * LoadedView the first time it is used. While the control is active, two throttled subscriptions
 * watch ViewModel.Lines. One turns the lines into text with LinesToDiff and sets the editor's
 * text. The other hands the lines to the left DiffInfoMargin and invalidates the background and
 * text layers so the diff redraws. On deactivation the margin's lines and the editor text are
 * cleared, but only if the editor was ever created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using GitHub.Extensions;
using GitHub.ViewModels;
using GitHub.Views.Diffs;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Rendering;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    public partial class TextDiffView : UserControl, IViewFor<ITextDiffViewModel>, ITextDiffView
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(ITextDiffViewModel), typeof(TextDiffView), new PropertyMetadata(null));

        DiffInfoMargin diffInfoMargin;

        /// <summary>
        /// Cached from the editor's first left margin; if that margin is not a DiffInfoMargin the
        /// cast gives null, so the lookup is repeated on every access.
        /// </summary>
        DiffInfoMargin DiffInfoMargin { get { return diffInfoMargin ?? (diffInfoMargin = TextEditor.TextArea.LeftMargins[0] as DiffInfoMargin); } }

        TextEditor textEditor;

        TextEditor TextEditor
        {
            // Any read of this property, including from the subscriptions, creates the editor and
            // attaches it to LoadedView.
            get { return textEditor ?? (textEditor = CreateTextEditor()); }
        }

        public List<DiffLine> Lines
        {
            get
            {
                // With no view model, callers get a new empty list instead of null.
                if (ViewModel == null)
                    return new List<DiffLine>();

                return ViewModel.Lines;
            }
        }

        public TextDiffView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // The 50 ms throttle on the main-thread scheduler merges rapid changes into one
                // update. Whitespace-only text is dropped, so the editor keeps its previous
                // content.
                d(this.WhenAny(x => x.ViewModel.Lines, x => x.Value)
                    .DistinctUntilChanged()
                    .Throttle(TimeSpan.FromMilliseconds(50), RxApp.MainThreadScheduler)
                    .Select(x => x.LinesToDiff())
                    .Where(text => !string.IsNullOrWhiteSpace(text))
                    .Subscribe(text => TextEditor.Text = text));

                // This watches the same source as the subscription above. Here null or empty line
                // lists are skipped, so the margin keeps its last lines.
                d(this.WhenAny(x => x.ViewModel.Lines, x => x.Value)
                    .DistinctUntilChanged()
                    .Throttle(TimeSpan.FromMilliseconds(50), RxApp.MainThreadScheduler)
                    .WhereNotNull()
                    .Where(lines => lines.Count > 0)
                    .Subscribe(lines =>
                    {
                        DiffInfoMargin.Lines = lines;
                        // The margin and both text-view layers are redrawn so they match the new
                        // lines.
                        TextEditor.TextArea.TextView.InvalidateLayer(KnownLayer.Background);
                        TextEditor.TextArea.TextView.InvalidateLayer(KnownLayer.Text);
                        DiffInfoMargin.InvalidateVisual();
                    }));

                d(Disposable.Create(() =>
                {
                    // This tests the field rather than the property, so deactivating never builds
                    // an editor just to clear it.
                    if (textEditor == null) return;

                    DiffInfoMargin.Lines = null;
                    textEditor.Text = "";
                }));
            });
        }

        TextEditor CreateTextEditor()
        {
            var textEditor = TextEditorFactory.Create(this);
            textEditor.Style = FindResource("TextEditorStyle") as Style;

            // Selected text keeps the editor's normal foreground colour instead of a separate
            // selection colour.
            textEditor.TextArea.SelectionForeground = textEditor.Foreground;

            LoadedView.Children.Add(textEditor);
            return textEditor;
        }

        public ITextDiffViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as ITextDiffViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as ITextDiffViewModel; }
        }
    }
}
