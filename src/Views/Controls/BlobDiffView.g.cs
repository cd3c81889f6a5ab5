#pragma warning disable 1591

namespace GitHub.Views.Controls {
    #line 1 "..\..\..\..\VisualStudio\Views\Controls\BlobDiffView.xaml"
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
    using GitHub.UI;
    using System.Diagnostics.CodeAnalysis;
    using GitHub.Models;
    using ReactiveUI;
    using ReactiveUI.Xaml;
    using System.Reactive;
    using System.Reactive.Linq;
    using GitHub.Extensions;
    
    
    /// <summary>
    /// BlobDiffView
    /// </summary>
    public class BlobDiffView : System.Windows.Controls.UserControl, ReactiveUI.IViewFor<GitHub.ViewModels.IBlobDiffViewModel>, System.Windows.Markup.IComponentConnector {
        
        
        #line 43 "..\..\..\..\VisualStudio\Views\Controls\BlobDiffView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal System.Windows.Controls.TextBlock explanation;
        
        #line default
        #line hidden
        
        
        #line 47 "..\..\..\..\VisualStudio\Views\Controls\BlobDiffView.xaml"
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification="Accessed through XAML markup.")]
        internal GitHub.UI.OcticonLinkButton openContainingFolder;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        public static readonly System.Windows.DependencyProperty ViewModelProperty = System.Windows.DependencyProperty.Register("ViewModel", typeof(GitHub.ViewModels.IBlobDiffViewModel), typeof(BlobDiffView), new PropertyMetadata(null));
        
        public BlobDiffView() {
            this.InitializeComponent();
            this.WhenActivated(d => {
                d(this.OneWayBind(ViewModel, vm => vm.ExplanationMessage, v => v.explanation.Text));
                d(this.BindCommand(ViewModel, vm => vm.OpenContainingFolder, v => v.openContainingFolder));
            });
        }
        
        /// <summary>
        /// The ViewModel to display
        /// </summary>
        public GitHub.ViewModels.IBlobDiffViewModel ViewModel {
            get {
                return this.GetValue(ViewModelProperty) as GitHub.ViewModels.IBlobDiffViewModel;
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
                ViewModel = value as GitHub.ViewModels.IBlobDiffViewModel;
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
            System.Uri resourceLocater = new System.Uri("/GitHub;component/views/controls/blobdiffview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\VisualStudio\Views\Controls\BlobDiffView.xaml"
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
            this.explanation = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 2:
            this.openContainingFolder = ((GitHub.UI.OcticonLinkButton)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
