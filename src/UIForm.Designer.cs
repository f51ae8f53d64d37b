#pragma warning disable 1591

namespace FlexiDesktop {
    
    
    /// <summary>
    /// UIForm
    /// </summary>
    public partial class UIForm : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 58 "..\..\UIForm.xaml"
        internal System.Windows.Media.ImageBrush imgBackground;
        
        #line default
        #line hidden
        
        
        #line 74 "..\..\UIForm.xaml"
        internal System.Windows.Controls.DockPanel mainPanel;
        
        #line default
        #line hidden
        
        
        #line 76 "..\..\UIForm.xaml"
        internal MaterialDesignThemes.Wpf.ColorZone header;
        
        #line default
        #line hidden
        
        
        #line 80 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ColumnDefinition hcol1;
        
        #line default
        #line hidden
        
        
        #line 82 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ColumnDefinition hcol2;
        
        #line default
        #line hidden
        
        
        #line 84 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ColumnDefinition hcol3;
        
        #line default
        #line hidden
        
        
        #line 86 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ColumnDefinition hcol4;
        
        #line default
        #line hidden
        
        
        #line 88 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ColumnDefinition hcol5;
        
        #line default
        #line hidden
        
        
        #line 90 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ColumnDefinition hcol6;
        
        #line default
        #line hidden
        
        
        #line 92 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ColumnDefinition hcol7;
        
        #line default
        #line hidden
        
        
        #line 95 "..\..\UIForm.xaml"
        internal System.Windows.Controls.Button btnBack;
        
        #line default
        #line hidden
        
        
        #line 102 "..\..\UIForm.xaml"
        internal System.Windows.Controls.TextBlock title;
        
        #line default
        #line hidden
        
        
        #line 108 "..\..\UIForm.xaml"
        internal System.Windows.Controls.Button btnPersIcon;
        
        #line default
        #line hidden
        
        
        #line 114 "..\..\UIForm.xaml"
        internal System.Windows.Controls.Button btnSideMenu;
        
        #line default
        #line hidden
        
        
        #line 120 "..\..\UIForm.xaml"
        internal System.Windows.Controls.Button btnCopilotMenu;
        
        #line default
        #line hidden
        
        
        #line 127 "..\..\UIForm.xaml"
        internal MaterialDesignThemes.Wpf.PopupBox btnSetting;
        
        #line default
        #line hidden
        
        
        #line 220 "..\..\UIForm.xaml"
        internal System.Windows.Controls.Button btnDashboard;
        
        #line default
        #line hidden
        
        
        #line 242 "..\..\UIForm.xaml"
        internal System.Windows.Controls.Image imageRedwood;
        
        #line default
        #line hidden
        
        
        #line 272 "..\..\UIForm.xaml"
        internal System.Windows.Controls.StackPanel divSubTitle;
        
        #line default
        #line hidden
        
        
        #line 275 "..\..\UIForm.xaml"
        internal System.Windows.Controls.Label lblSubTitle;
        
        #line default
        #line hidden
        
        
        #line 280 "..\..\UIForm.xaml"
        internal MaterialDesignThemes.Wpf.DialogHost popupDialog;
        
        #line default
        #line hidden
        
        
        #line 281 "..\..\UIForm.xaml"
        internal System.Windows.Controls.TextBlock popupLabel;
        
        #line default
        #line hidden
        
        
        #line 305 "..\..\UIForm.xaml"
        internal System.Windows.Controls.TextBox FruitTextBox;
        
        #line default
        #line hidden
        
        
        #line 314 "..\..\UIForm.xaml"
        internal System.Windows.Controls.StackPanel divFooter;
        
        #line default
        #line hidden
        
        
        #line 321 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ProgressBar progressBar;
        
        #line default
        #line hidden
        
        
        #line 339 "..\..\UIForm.xaml"
        internal System.Windows.Controls.Grid divBody;
        
        #line default
        #line hidden
        
        
        #line 352 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ScrollViewer bodyScrollViewer;
        
        #line default
        #line hidden
        
        
        #line 355 "..\..\UIForm.xaml"
        internal System.Windows.Controls.StackPanel btnContainer;
        
        #line default
        #line hidden
        
        
        #line 358 "..\..\UIForm.xaml"
        internal System.Windows.Controls.WrapPanel btnContainerContent;
        
        #line default
        #line hidden
        
        
        #line 364 "..\..\UIForm.xaml"
        internal System.Windows.Controls.WrapPanel bodyContent;
        
        #line default
        #line hidden
        
        
        #line 367 "..\..\UIForm.xaml"
        internal System.Windows.Controls.DockPanel bodyList;
        
        #line default
        #line hidden
        
        
        #line 371 "..\..\UIForm.xaml"
        internal System.Windows.Controls.StackPanel divMenuSearch;
        
        #line default
        #line hidden
        
        
        #line 375 "..\..\UIForm.xaml"
        internal FlexiDesktop.Controls.FlexiMenuSearch menuSearch;
        
        #line default
        #line hidden
        
        
        #line 390 "..\..\UIForm.xaml"
        internal System.Windows.Controls.StackPanel divLogout;
        
        #line default
        #line hidden
        
        
        #line 391 "..\..\UIForm.xaml"
        internal System.Windows.Controls.Button btnLogout;
        
        #line default
        #line hidden
        
        
        #line 397 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ListBox listView2;
        
        #line default
        #line hidden
        
        
        #line 404 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ListBox listView;
        
        #line default
        #line hidden
        
        
        #line 413 "..\..\UIForm.xaml"
        internal System.Windows.Controls.DockPanel bodyLOV;
        
        #line default
        #line hidden
        
        
        #line 416 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ColumnDefinition col2;
        
        #line default
        #line hidden
        
        
        #line 418 "..\..\UIForm.xaml"
        internal System.Windows.Controls.TextBlock lblLOVPaging;
        
        #line default
        #line hidden
        
        
        #line 425 "..\..\UIForm.xaml"
        internal System.Windows.Controls.Button btnPrev;
        
        #line default
        #line hidden
        
        
        #line 430 "..\..\UIForm.xaml"
        internal System.Windows.Controls.Button btnNext;
        
        #line default
        #line hidden
        
        
        #line 436 "..\..\UIForm.xaml"
        internal System.Windows.Controls.ListView lvLOV;
        
        #line default
        #line hidden
        
        
        #line 437 "..\..\UIForm.xaml"
        internal System.Windows.Controls.GridView gvLOV;
        
        #line default
        #line hidden
        
        
        #line 454 "..\..\UIForm.xaml"
        internal MaterialDesignThemes.Wpf.Snackbar MainSnackbar;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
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
            System.Uri resourceLocater = new System.Uri("/FlexiDesktop;component/uiform.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\UIForm.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
            
            #line 8 "..\..\UIForm.xaml"
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
            
            #line default
            #line hidden
            
            #line 8 "..\..\UIForm.xaml"
            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Window_MouseDown);
            
            #line default
            #line hidden
            return;
            case 2:
            this.imgBackground = ((System.Windows.Media.ImageBrush)(target));
            return;
            case 3:
            this.mainPanel = ((System.Windows.Controls.DockPanel)(target));
            return;
            case 4:
            this.header = ((MaterialDesignThemes.Wpf.ColorZone)(target));
            return;
            case 5:
            this.hcol1 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 6:
            this.hcol2 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 7:
            this.hcol3 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 8:
            this.hcol4 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 9:
            this.hcol5 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 10:
            this.hcol6 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 11:
            this.hcol7 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 12:
            this.btnBack = ((System.Windows.Controls.Button)(target));
            
            #line 95 "..\..\UIForm.xaml"
            this.btnBack.Click += new System.Windows.RoutedEventHandler(this.btnBack_Click);
            
            #line default
            #line hidden
            return;
            case 13:
            this.title = ((System.Windows.Controls.TextBlock)(target));
            
            #line 102 "..\..\UIForm.xaml"
            this.title.KeyDown += new System.Windows.Input.KeyEventHandler(this.title_KeyDown);
            
            #line default
            #line hidden
            return;
            case 14:
            this.btnPersIcon = ((System.Windows.Controls.Button)(target));
            return;
            case 15:
            this.btnSideMenu = ((System.Windows.Controls.Button)(target));
            
            #line 114 "..\..\UIForm.xaml"
            this.btnSideMenu.Click += new System.Windows.RoutedEventHandler(this.btnSideMenu_Click);
            
            #line default
            #line hidden
            return;
            case 16:
            this.btnCopilotMenu = ((System.Windows.Controls.Button)(target));
            
            #line 120 "..\..\UIForm.xaml"
            this.btnCopilotMenu.Click += new System.Windows.RoutedEventHandler(this.btnCopilotMenu_Click);
            
            #line default
            #line hidden
            return;
            case 17:
            this.btnSetting = ((MaterialDesignThemes.Wpf.PopupBox)(target));
            return;
            case 18:
            
            #line 155 "..\..\UIForm.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.btnSetting_Click);
            
            #line default
            #line hidden
            return;
            case 19:
            
            #line 183 "..\..\UIForm.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.btnSetting_Click);
            
            #line default
            #line hidden
            return;
            case 20:
            
            #line 201 "..\..\UIForm.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.btnSetting_Click);
            
            #line default
            #line hidden
            return;
            case 21:
            
            #line 209 "..\..\UIForm.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.btnSetting_Click);
            
            #line default
            #line hidden
            return;
            case 22:
            
            #line 215 "..\..\UIForm.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.btnSetting_Click);
            
            #line default
            #line hidden
            return;
            case 23:
            this.btnDashboard = ((System.Windows.Controls.Button)(target));
            
            #line 220 "..\..\UIForm.xaml"
            this.btnDashboard.Click += new System.Windows.RoutedEventHandler(this.btnDashboard_Click);
            
            #line default
            #line hidden
            return;
            case 24:
            this.imageRedwood = ((System.Windows.Controls.Image)(target));
            return;
            case 25:
            this.divSubTitle = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 26:
            this.lblSubTitle = ((System.Windows.Controls.Label)(target));
            return;
            case 27:
            this.popupDialog = ((MaterialDesignThemes.Wpf.DialogHost)(target));
            return;
            case 28:
            this.popupLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 29:
            this.FruitTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 30:
            this.divFooter = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 31:
            this.progressBar = ((System.Windows.Controls.ProgressBar)(target));
            return;
            case 32:
            this.divBody = ((System.Windows.Controls.Grid)(target));
            return;
            case 33:
            this.bodyScrollViewer = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 34:
            this.btnContainer = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 35:
            this.btnContainerContent = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 36:
            this.bodyContent = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 37:
            this.bodyList = ((System.Windows.Controls.DockPanel)(target));
            return;
            case 38:
            this.divMenuSearch = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 39:
            this.menuSearch = ((FlexiDesktop.Controls.FlexiMenuSearch)(target));
            return;
            case 40:
            this.divLogout = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 41:
            this.btnLogout = ((System.Windows.Controls.Button)(target));
            
            #line 391 "..\..\UIForm.xaml"
            this.btnLogout.Click += new System.Windows.RoutedEventHandler(this.btnLogout_Click);
            
            #line default
            #line hidden
            return;
            case 42:
            this.listView2 = ((System.Windows.Controls.ListBox)(target));
            return;
            case 43:
            this.listView = ((System.Windows.Controls.ListBox)(target));
            return;
            case 44:
            this.bodyLOV = ((System.Windows.Controls.DockPanel)(target));
            return;
            case 45:
            this.col2 = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 46:
            this.lblLOVPaging = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 47:
            this.btnPrev = ((System.Windows.Controls.Button)(target));
            
            #line 425 "..\..\UIForm.xaml"
            this.btnPrev.Click += new System.Windows.RoutedEventHandler(this.btnPrev_Click);
            
            #line default
            #line hidden
            return;
            case 48:
            this.btnNext = ((System.Windows.Controls.Button)(target));
            
            #line 430 "..\..\UIForm.xaml"
            this.btnNext.Click += new System.Windows.RoutedEventHandler(this.btnNext_Click);
            
            #line default
            #line hidden
            return;
            case 49:
            this.lvLOV = ((System.Windows.Controls.ListView)(target));
            return;
            case 50:
            this.gvLOV = ((System.Windows.Controls.GridView)(target));
            return;
            case 51:
            this.MainSnackbar = ((MaterialDesignThemes.Wpf.Snackbar)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
