#pragma warning disable 1591

namespace GitHub.Views.Controls {
    #line 1 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
    using System;
    
    #line default
    #line hidden
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shell;
    using GitHub.Models;
    using GitHub.UI;
    using System.Diagnostics.CodeAnalysis;
    using ICSharpCode.AvalonEdit;
    using ReactiveUI;
    using ReactiveUI.Xaml;
    using System.Reactive;
    using System.Reactive.Linq;
    using GitHub.Extensions;
    
    
    /// <summary>
    /// HistoryView
    /// </summary>
    public class HistoryView : System.Windows.Controls.UserControl, ReactiveUI.IViewFor<GitHub.ViewModels.IHistoryViewModel>, System.Windows.Markup.IComponentConnector {
        
        
        #line 11 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal System.Windows.Controls.Grid historyGrid;
        
        #line default
        #line hidden
        
        
        #line 14 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal System.Windows.Controls.Grid commitsGrid;
        
        #line default
        #line hidden
        
        
        #line 45 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal System.Windows.Controls.TextBlock loadingCommitsText;
        
        #line default
        #line hidden
        
        
        #line 55 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal System.Windows.Controls.TextBlock noCommitsText;
        
        #line default
        #line hidden
        
        
        #line 72 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal GitHub.UI.InfiniteScrollViewer commitScrollViewer;
        
        #line default
        #line hidden
        
        
        #line 76 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal GitHub.UI.ListBoxEx historyListBox;
        
        #line default
        #line hidden
        
        
        #line 91 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal System.Windows.Controls.GridSplitter Splitter;
        
        #line default
        #line hidden
        
        
        #line 94 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal System.Windows.Controls.Grid commitDetailsGrid;
        
        #line default
        #line hidden
        
        
        #line 97 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal Commit commit;
        
        #line default
        #line hidden
        
        
        #line 100 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal CommittedChangeView fileCommit;
        
        #line default
        #line hidden
        
        
        #line 111 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal System.Windows.Controls.TextBlock noCommitSelected;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        public static readonly System.Windows.DependencyProperty ViewModelProperty = System.Windows.DependencyProperty.Register("ViewModel", typeof(GitHub.ViewModels.IHistoryViewModel), typeof(HistoryView));
        
        public HistoryView() {
            this.InitializeComponent();
            this.DataContextChanged += (s, e) => ViewModel = e.NewValue as GitHub.ViewModels.IHistoryViewModel;
            this.WhenActivated(d => {
                d(this.BindCommand(ViewModel, vm => vm.LoadMoreCommits, v => v.commitScrollViewer, "OnScrollHitBottom"));
                d(this.OneWayBind(ViewModel, vm => vm.SelectedCommitViewModel, v => v.commit.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.IsCommitSelected, v => v.commit.Visibility));
                d(this.WhenAny(x => x.ViewModel.HasCommits, x => x.Value)
                    .CombineLatest(
                        this.WhenAnyObservable(x => x.ViewModel.LoadMoreCommits.IsExecuting), 
                        (hasCommits, isLoadingCommits) => hasCommits ? false : isLoadingCommits)
                    .BindTo(this, v => v.loadingCommitsText.Visibility, () => false, BooleanToVisibilityHint.None));
                d(this.WhenAny(x => x.ViewModel.HasCommits, x => x.Value)
                    .CombineLatest(
                        this.WhenAnyObservable(x => x.ViewModel.LoadMoreCommits.IsExecuting), 
                        (hasCommits, isLoadingCommits) => hasCommits ? true : isLoadingCommits)
                    .BindTo(this, v => v.noCommitsText.Visibility, () => false, BooleanToVisibilityHint.Inverse));
                d(this.WhenAny(x => x.ViewModel.Commits.SelectedFile, x => x.Value != null)
                    .BindTo(this, x => x.fileCommit.Visibility, () => false, null));
                d(this.OneWayBind(ViewModel, vm => vm.Commits.SelectedFile, v => v.fileCommit.DataContext));
                d(this.WhenAny(x => x.ViewModel.IsCommitSelected, x => x.ViewModel.Commits.SelectedFile,
                   (isCommitSelected, selectedFile) => isCommitSelected.Value || selectedFile.Value != null)
                    .BindTo(this, v => v.noCommitSelected.Visibility, () => false, BooleanToVisibilityHint.Inverse));
                d(this.OneWayBind(ViewModel, vm => vm.HasCommits, v => v.commitScrollViewer.Visibility));
                d(this.Bind(ViewModel, vm => vm.Commits.SelectedCommit, v => v.historyListBox.SelectedItem));
                d(this.OneWayBind(ViewModel, vm => vm.Commits, v => v.historyListBox.ItemsSource));
            });
        }
        
        /// <summary>
        /// The ViewModel to display
        /// </summary>
        public GitHub.ViewModels.IHistoryViewModel ViewModel {
            get {
                return this.GetValue(ViewModelProperty) as GitHub.ViewModels.IHistoryViewModel;
            }
            set {
                this.SetValue(ViewModelProperty, value);
            }
        }
        
        object ReactiveUI.IViewFor.ViewModel {
            get {
                return ViewModel;
            }
            set {
                ViewModel = value as GitHub.ViewModels.IHistoryViewModel;
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/GitHub;component/views/controls/historyview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\VisualStudio\Views\Controls\HistoryView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.historyGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.commitsGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.loadingCommitsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.noCommitsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.commitScrollViewer = ((GitHub.UI.InfiniteScrollViewer)(target));
            return;
            case 6:
            this.historyListBox = ((GitHub.UI.ListBoxEx)(target));
            return;
            case 7:
            this.Splitter = ((System.Windows.Controls.GridSplitter)(target));
            return;
            case 8:
            this.commitDetailsGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 9:
            this.commit = ((Commit)(target));
            return;
            case 10:
            this.fileCommit = ((CommittedChangeView)(target));
            return;
            case 11:
            this.noCommitSelected = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
