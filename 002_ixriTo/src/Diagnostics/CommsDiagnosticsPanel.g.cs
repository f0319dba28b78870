#pragma warning disable 1591

namespace ixriTo.Diagnostics {
    
    
    /// <summary>
    /// CommsDiagnosticsPanel
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class CommsDiagnosticsPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 30 "..\..\..\Diagnostics\CommsDiagnosticsPanel.xaml"
        internal System.Windows.Controls.Label _PanelLabel;
        
        #line default
        #line hidden
        
        
        #line 43 "..\..\..\Diagnostics\CommsDiagnosticsPanel.xaml"
        internal System.Windows.Controls.Button Reset;
        
        #line default
        #line hidden
        
        
        #line 49 "..\..\..\Diagnostics\CommsDiagnosticsPanel.xaml"
        internal System.Windows.Controls.Grid Devices;
        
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
            System.Uri resourceLocater = new System.Uri("/ixriTo;component/diagnostics/commsdiagnosticspanel.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Diagnostics\CommsDiagnosticsPanel.xaml"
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
            this.Reset = ((System.Windows.Controls.Button)(target));
            
            #line 44 "..\..\..\Diagnostics\CommsDiagnosticsPanel.xaml"
            this.Reset.Click += new System.Windows.RoutedEventHandler(this.Reset_Click);
            
            #line default
            #line hidden
            return;
            case 3:
            this.Devices = ((System.Windows.Controls.Grid)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
