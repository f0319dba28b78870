#pragma warning disable 1591

namespace ixriTo {
    
    
    /// <summary>
    /// CompassSettingsDisplay
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class CompassSettingsDisplay : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 11 "..\..\CompassSettingsDisplay.xaml"
        internal System.Windows.Controls.Label _PanelLabel;
        
        #line default
        #line hidden
        
        
        #line 33 "..\..\CompassSettingsDisplay.xaml"
        internal SolviVia.UI.TextBoxFloat MagneticVariation;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ixriTo;component/compasssettingsdisplay.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\CompassSettingsDisplay.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this._PanelLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 2:
            this.MagneticVariation = ((SolviVia.UI.TextBoxFloat)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
