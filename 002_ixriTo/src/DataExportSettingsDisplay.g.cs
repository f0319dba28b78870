#pragma warning disable 1591

namespace ixriTo {
    
    
    /// <summary>
    /// DataExportSettingsDisplay
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class DataExportSettingsDisplay : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 20 "..\..\DataExportSettingsDisplay.xaml"
        internal System.Windows.Controls.StackPanel CommPortList;
        
        #line default
        #line hidden
        
        
        #line 28 "..\..\DataExportSettingsDisplay.xaml"
        internal System.Windows.Controls.CheckBox SendDPT;
        
        #line default
        #line hidden
        
        
        #line 30 "..\..\DataExportSettingsDisplay.xaml"
        internal System.Windows.Controls.CheckBox SendHDG;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\DataExportSettingsDisplay.xaml"
        internal System.Windows.Controls.CheckBox SendPVRND;
        
        #line default
        #line hidden
        
        
        #line 34 "..\..\DataExportSettingsDisplay.xaml"
        internal System.Windows.Controls.CheckBox SendMTW;
        
        #line default
        #line hidden
        
        
        #line 49 "..\..\DataExportSettingsDisplay.xaml"
        internal System.Windows.Controls.ComboBox BaudRateBox;
        
        #line default
        #line hidden
        
        
        #line 59 "..\..\DataExportSettingsDisplay.xaml"
        internal System.Windows.Controls.ComboBox MaxRateBox;
        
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
            System.Uri resourceLocater = new System.Uri("/ixriTo;component/dataexportsettingsdisplay.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\DataExportSettingsDisplay.xaml"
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
            
            #line 4 "..\..\DataExportSettingsDisplay.xaml"
            ((ixriTo.DataExportSettingsDisplay)(target)).Loaded += new System.Windows.RoutedEventHandler(this.UserControl_Loaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.CommPortList = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 3:
            this.SendDPT = ((System.Windows.Controls.CheckBox)(target));
            
            #line 28 "..\..\DataExportSettingsDisplay.xaml"
            this.SendDPT.Checked += new System.Windows.RoutedEventHandler(this.SendDPT_Checked);
            
            #line default
            #line hidden
            
            #line 28 "..\..\DataExportSettingsDisplay.xaml"
            this.SendDPT.Unchecked += new System.Windows.RoutedEventHandler(this.SendDPT_Unchecked);
            
            #line default
            #line hidden
            return;
            case 4:
            this.SendHDG = ((System.Windows.Controls.CheckBox)(target));
            
            #line 30 "..\..\DataExportSettingsDisplay.xaml"
            this.SendHDG.Checked += new System.Windows.RoutedEventHandler(this.SendHDG_Checked);
            
            #line default
            #line hidden
            
            #line 30 "..\..\DataExportSettingsDisplay.xaml"
            this.SendHDG.Unchecked += new System.Windows.RoutedEventHandler(this.SendHDG_Unchecked);
            
            #line default
            #line hidden
            return;
            case 5:
            this.SendPVRND = ((System.Windows.Controls.CheckBox)(target));
            
            #line 32 "..\..\DataExportSettingsDisplay.xaml"
            this.SendPVRND.Checked += new System.Windows.RoutedEventHandler(this.SendPNAV_Checked);
            
            #line default
            #line hidden
            
            #line 32 "..\..\DataExportSettingsDisplay.xaml"
            this.SendPVRND.Unchecked += new System.Windows.RoutedEventHandler(this.SendPNAV_Unchecked);
            
            #line default
            #line hidden
            return;
            case 6:
            this.SendMTW = ((System.Windows.Controls.CheckBox)(target));
            
            #line 34 "..\..\DataExportSettingsDisplay.xaml"
            this.SendMTW.Checked += new System.Windows.RoutedEventHandler(this.SendMTW_Checked);
            
            #line default
            #line hidden
            
            #line 34 "..\..\DataExportSettingsDisplay.xaml"
            this.SendMTW.Unchecked += new System.Windows.RoutedEventHandler(this.SendMTW_Unchecked);
            
            #line default
            #line hidden
            return;
            case 7:
            this.BaudRateBox = ((System.Windows.Controls.ComboBox)(target));
            
            #line 49 "..\..\DataExportSettingsDisplay.xaml"
            this.BaudRateBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.BaudRateBox_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 8:
            this.MaxRateBox = ((System.Windows.Controls.ComboBox)(target));
            
            #line 59 "..\..\DataExportSettingsDisplay.xaml"
            this.MaxRateBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.MaxRateBox_SelectionChanged);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}
