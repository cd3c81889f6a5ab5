#pragma warning disable 1591

namespace GitHub.Views.Controls {
    #line 1 "..\..\..\..\VisualStudio\Views\Controls\CollapsedDiffView.xaml"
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
    
    
    /// <summary>
    /// CollapsedDiffView
    /// </summary>
    public class CollapsedDiffView : System.Windows.Controls.UserControl, ReactiveUI.IViewFor<GitHub.ViewModels.CollapsedDiffViewModel>, System.Windows.Markup.IComponentConnector {
        
        private bool _contentLoaded;
        
        public static readonly System.Windows.DependencyProperty ViewModelProperty = System.Windows.DependencyProperty.Register("ViewModel", typeof(GitHub.ViewModels.CollapsedDiffViewModel), typeof(CollapsedDiffView), new PropertyMetadata(null));
        
        public CollapsedDiffView() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// The ViewModel to display
        /// </summary>
        public GitHub.ViewModels.CollapsedDiffViewModel ViewModel {
            get {
                return this.GetValue(ViewModelProperty) as GitHub.ViewModels.CollapsedDiffViewModel;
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
                ViewModel = value as GitHub.ViewModels.CollapsedDiffViewModel;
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
            System.Uri resourceLocater = new System.Uri("/GitHub;component/views/controls/collapseddiffview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\VisualStudio\Views\Controls\CollapsedDiffView.xaml"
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
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
