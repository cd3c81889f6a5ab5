/*
 * Shows a working-directory diff in a text editor that is created on first use, with a left margin
 * marking changed lines. While the view is active, changes to the view model's Lines are throttled
 * to 50 ms on the main-thread scheduler. They then feed two separate pipelines: one sets the
 * editor text and one sets the margin lines. The view model's RedrawMargin signal repaints the
 * margin. On deactivation the margin lines and editor text are cleared, but only if an editor was
 * ever created.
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
    /// <summary>
    /// Interaction logic for UncommittedTextDiffView.xaml
    /// </summary>
    public partial class UncommittedTextDiffView : UserControl, IViewFor<IUncommittedTextDiffViewModel>, Diffs.IUncommittedDiffView
    {
        WorkingDirectoryDiffInfoMargin diffInfoMargin;
        TextEditor textEditor;
        
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IUncommittedTextDiffViewModel), typeof(UncommittedTextDiffView), new PropertyMetadata(null));

        /// <summary>
        /// Without a view model this returns a new empty list on each read.
        /// </summary>
        public List<DiffLine> Lines
        {
            get { return ViewModel == null ? new List<DiffLine>() : ViewModel.Lines; }
        }

        public UncommittedTextDiffView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // The text is replaced only when the rendered diff has non-whitespace content, so
                // an empty diff leaves the previous text showing.
                d(this.WhenAny(x => x.ViewModel.Lines, x => x.Value)
                    .DistinctUntilChanged()
                    .Throttle(TimeSpan.FromMilliseconds(50), RxApp.MainThreadScheduler)
                    .Select(x => x.LinesToDiff())
                    .Where(text => !String.IsNullOrWhiteSpace(text))
                    .Subscribe(text => TextEditor.Text = text)
                    );

                // Null or empty lists are skipped, so the margin keeps its old lines. The
                // background layer is invalidated so the highlighting is redrawn against the new
                // lines.
                d(this.WhenAny(x => x.ViewModel.Lines, x => x.Value)
                    .DistinctUntilChanged()
                    .Throttle(TimeSpan.FromMilliseconds(50), RxApp.MainThreadScheduler)
                    .WhereNotNull()
                    .Where(lines => lines.Count > 0)
                    .Subscribe(lines =>
                    {
                        DiffInfoMargin.Lines = lines;
                        TextEditor.TextArea.TextView.InvalidateLayer(KnownLayer.Background);
                    }));

                // Switch drops the RedrawMargin stream of a replaced view model and follows only
                // the current one.
                d(this.WhenAny(x => x.ViewModel, x => x.Value)
                    .WhereNotNull()
                    .Select(x => x.RedrawMargin)
                    .Switch()
                    .Subscribe(_ => DiffInfoMargin.InvalidateVisual()));

                d(Disposable.Create(() =>
                {
                    // The field is checked rather than the TextEditor property, so clearing never
                    // creates an editor just to empty it.
                    if (textEditor == null)
                        return;

                    DiffInfoMargin.Lines = null;
                    textEditor.Text = "";
                }));
            });
        }

        TextEditor CreateTextEditor()
        {
            var editor = TextEditorFactory.Create(this);
            editor.Style = FindResource("TextEditorStyle") as Style;
            editor.TextArea.SelectionForeground = editor.Foreground;
            // The editor joins the visual tree only when TextEditor is first read.
            LoadedView.Children.Add(editor);
            return editor;
        }

        WorkingDirectoryDiffInfoMargin DiffInfoMargin
        {
            // The cast yields null if the first left margin is some other type. Because null is
            // not cached, the lookup repeats on each read.
            get
            {
                // ReSharper disable once SuspiciousTypeConversion.Global
                return diffInfoMargin ?? (diffInfoMargin = TextEditor.TextArea.LeftMargins[0] as WorkingDirectoryDiffInfoMargin);
            }
        }

        TextEditor TextEditor
        {
            get { return textEditor ?? (textEditor = CreateTextEditor()); }
        }

        public IUncommittedTextDiffViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IUncommittedTextDiffViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IUncommittedTextDiffViewModel; }
        }
    }
}
