/*
 * Hosts view-model screens in WPF tabs for one EcoSpace, and wires in menu handling, skins, drag
 * and drop, keyboard shortcuts, a background screen and helpers for automated tests. EasyInit must
 * run first: it creates the MenuHandling, builds menus and skins, and then InstallMenuHandling
 * subscribes to the async and delete services, mounts the drop target and shows the background
 * screen. Most other members read _menuHandling, so they depend on that order. Screens are built
 * by GetGenericWindow, which applies access groups and zoom, and are handed to
 * WECPOFTabViewStackLogic, which owns the tab and navigation state. Every content switch calls
 * back into UpdateApplicationBackground, which shows the background screen in place of the tab
 * control once no tab items remain.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Eco.Handles;
using System.Threading;

using Eco.ViewModel.Runtime;
using Eco.ObjectRepresentation;

using System.Windows.Threading;
using Eco.UmlRt;
using System.Collections.ObjectModel;
using Eco.Services;

using Eco.WPF;
using Eco.ViewModel.WPF;
using Eco.Actions.Runtime;


namespace WECPOFLogic
{
    public partial class WECPOFTabBased : UserControl, IWECPOFWinFactory, IWECPOFWindowEnvironment
    {
        /// <summary>
        /// Bound as the ItemsSource of MainTabControl1 and shared with the tab stack logic, so tabs
        /// are added and removed through this collection rather than through the control's Items.
        /// </summary>
        ObservableCollection<TabItem> _tabs = new ObservableCollection<TabItem>();
        bool _isFullScreen = false;
        /// <summary>
        /// View model name looked up for the right-hand drop area; if the application defines no
        /// view model by this name, InitRightSideDropTarget leaves the panel untouched.
        /// </summary>
        private const string RightSideDropTarget = "DropTargetViewModel";

        /// <summary>
        /// Base name of the background view model; GetEffectiveDefaultBackgroundViewModel may
        /// append "_" plus the global target group to it.
        /// </summary>
        private const string DefaultBackgroundViewModel = "DefaultBackgroundViewModel";

        public WECPOFTabBased()
        {
            InitializeComponent();


            // Items must be emptied before ItemsSource is assigned, because WPF throws when
            // ItemsSource is set on an ItemsControl whose Items already holds entries, such as
            // tabs declared in XAML.
            MainTabControl1.Items.Clear();            
            MainTabControl1.ItemsSource = _tabs;


            _WECPOFSkinHandling = new WECPOFSkinHandling(this);          

            // The tab stack logic takes the tab control, the shared _tabs collection and the two
            // button panels, and from then on manages tab content and navigation for this control.
            _WECPOFTabViewStackLogic = new WECPOFTabViewStackLogic(MainTabControl1, null, null, _tabs, 
                StackPanelForButtonsHolder,StackPanelForTopButtons);


            // After each content switch, the tab count decides whether the background screen
            // replaces the tab control.
            _WECPOFTabViewStackLogic.OnContentSwitch += new EventHandler<OnContentSwitchEventArgs>(_WECPOFTabViewStackLogic_OnContentSwitch);            

            // Kept hidden until the async queue forms; the queue events from InstallMenuHandling
            // and the busy methods at the end toggle it.
            BusyAnimation.Visibility= Visibility.Collapsed;

            _DragDropObjectsList = new ObservableCollection<IObject>();
            // PreviewKeyDown runs on the tunnelling pass before child controls see the key, so
            // shortcuts there take priority. KeyDown handles only Escape, on the bubbling pass, so
            // a child that marks Escape handled keeps it.
            RootGrid.PreviewKeyDown += new KeyEventHandler(RootGrid_PreviewKeyDown);
            RootGrid.KeyDown += new KeyEventHandler(RootGrid_KeyDown);

            FocusManager.SetIsFocusScope(this, true);            

            tbLoading.Text = WECPOFWindowEnvironment.Text_Loading_Message;

            // Objects dragged onto the tab strip are opened, and the view for each goes into a new
            // tab (see tabControl1_Drop).
            MainTabControl1.AllowDrop = true;
            MainTabControl1.DragOver += new DragEventHandler(tabControl1_DragOver);
            MainTabControl1.Drop += new DragEventHandler(tabControl1_Drop);
        }

        /// <summary>
        /// Turns the dropped data into external id refs and, for each one that resolves to an
        /// object, runs the first enabled action on its class that brings up a view model.
        /// BringUpNewTabOverride is raised around each call so the view opens in a new tab, and the
        /// finally resets it even when the action throws. Nothing happens when the drop carries no
        /// id list.
        /// </summary>
        private void tabControl1_Drop(object sender, DragEventArgs e)
        {
            ExternalIdRefList els = _WECPOFTabViewStackLogic.GetDDExternalIdRefList(e);
            if (els != null)
            {
                IEcoObject ieco;
                foreach (ExternalIdRef eid in els)
                {
                    ieco = eid.AsObject(_menuHandling.EcoSpace);
                    if (ieco != null)
                    {
                        _WECPOFTabViewStackLogic.BringUpNewTabOverride = true;
                        try
                        {
                            _menuHandling.ExecuteFirstEnabledActionOnClassThatBringsUpViewModel(ieco.AsIObject().UmlClass, null, ieco);
                            e.Handled = true;
                        }
                        finally
                        {
                            _WECPOFTabViewStackLogic.BringUpNewTabOverride = false;
                        }
                    }
                }

            }
 
        }

        /// <summary>
        /// Always offers a Link effect, whatever the payload; tabControl1_Drop filters out data
        /// that is not an id list.
        /// </summary>
        private void tabControl1_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Link;
        }

        public void EasyInit(EcoSpace es, bool addStylesMenu, string pathToStyles, string styleToApply)
        {
            // Passes an empty target group, so the background view model keeps its base name.
            EasyInit(es, addStylesMenu, pathToStyles, styleToApply, "");
        }

        /// <summary>
        /// Order matters. View model definitions are registered for the EcoSpace before
        /// MenuHandling is built. The target group is set before the main menu is created and
        /// before the background name is first computed. The style path and resource target are set
        /// before the skins menu is built and a skin is applied. InstallMenuHandling comes last
        /// because it creates the background screen, which takes its resources from
        /// CurrentStyleDict.
        /// </summary>
        public void EasyInit(EcoSpace es, bool addStylesMenu, string pathToStyles, string styleToApply, string targetGroup)
        {
            WPFDequeuer.Active = true;
            Eco.ViewModel.Runtime.ViewModelDefinitionsInApplication.Init(es);
 

            _menuHandling = new MenuHandling(es);
            _menuHandling.GlobalTargetGroup = targetGroup;
            _menuHandling.InitMainMenu(MainMenu, this, this, this, true, addStylesMenu);            


            WECPOFSkinHandling.PathToStyles = pathToStyles;
            WECPOFSkinHandling.ResourceDictionaryTargetForStyles(this);
            BuildSkinsMenu();
            // A skin is applied only when a name is given; otherwise the current resources stay in
            // place.
            if (string.IsNullOrEmpty(styleToApply) == false)
                WECPOFSkinHandling.ApplySkin(styleToApply);
            // Hands over the same MenuHandling created above, so the service subscriptions and the
            // background screen are set up against this EcoSpace.
            InstallMenuHandling(_menuHandling);
            
        }
        
        public void EasyInit(EcoSpace es)
        {
            // Minimal setup with no styles menu, no style path, no skin and no target group.
            EasyInit(es, false, "", "");
        }
        
        /// <summary>
        /// Rebuilds the skins menu only when menu handling, its skins menu and skin handling all
        /// exist. The menu is cleared first so that repeated calls, for example after the style
        /// path changes, do not duplicate entries.
        /// </summary>
        public void BuildSkinsMenu()
        {
            if (_menuHandling != null && _menuHandling.SkinsMenu != null && _WECPOFSkinHandling != null)
            {
                _menuHandling.SkinsMenu.Items.Clear();
                _WECPOFSkinHandling.BuildSkinsMenu(_menuHandling.SkinsMenu);
            }
        }

        public StackPanel GetStackPanelForCommandButtons()
        {
            return StackPanelForButtonsHolder;
        }

        /// <summary>
        /// Builds a view-model control for the drop-target view model only if the application
        /// defines it for this EcoSpace's type. It replaces whatever the drag-target panel held
        /// before.
        /// </summary>
        private void InitRightSideDropTarget()
        {
            if (ViewModelDefinitionsInApplication.HasViewModel(RightSideDropTarget, GetEcoSpace().GetType()))
            {
                ViewModelWPFUserControl viewModelUC = new ViewModelWPFUserControl();
                viewModelUC.ViewModelName = RightSideDropTarget;
                viewModelUC.SetEcoSpace(_menuHandling.EcoSpace);
                _theRightSideDropTarget = viewModelUC;
                StackPanelForDragTarget.Children.Clear();
                StackPanelForDragTarget.Children.Add(_theRightSideDropTarget);                
            }
        }

        

        private FrameworkElement _theRightSideDropTarget = null;

        private void DataGridDragDropScratchPad_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Link;
        }

        /// <summary>
        /// Collects the objects behind a dropped id list into the shared drag-and-drop list. An id
        /// that fails to resolve is skipped. An object already in the list is not added again, so
        /// dropping the same two objects twice still leaves two entries.
        /// </summary>
        private void DataGridDragDropScratchPad_Drop(object sender, DragEventArgs e)
        {            
            // GetEcoSpace reads _menuHandling, so this handler needs EasyInit or
            // InstallMenuHandling to have run.
            if (GetEcoSpace() != null)
            {
                if (e.Data != null && e.Data.GetDataPresent(typeof(ExternalIdRefList)) == true)
                {
                    ExternalIdRefList els = e.Data.GetData(typeof(ExternalIdRefList)) as ExternalIdRefList;
                    List<IObject> iobjectlist = new List<IObject>();
                    IEcoObject ieo;
                    foreach (ExternalIdRef eid in els)
                    {
                        try
                        {
                            ieo = eid.AsObject(GetEcoSpace());
                            if (ieo != null)
                                iobjectlist.Add(ieo.AsIObject());
                        }
                        catch { } // disregard if this fails.. it may fail because file dragging allows itself to be used
                    }

                    foreach (IObject iol in iobjectlist)
                    {
                        if (GetDragDropObjectsList().IndexOf(iol) == -1)
                            GetDragDropObjectsList().Add(iol);
                    }
                }
            }
        }

        /// <summary>
        /// Dereferences _menuHandling directly; every caller depends on menu handling already being
        /// installed.
        /// </summary>
        EcoSpace GetEcoSpace()
        {
            return _menuHandling.EcoSpace;
        }

        private void _WECPOFTabViewStackLogic_OnContentSwitch(object sender, OnContentSwitchEventArgs e)
        {
            // A count of zero means the last tab is gone, so the background screen takes over the
            // application area; any other count removes it.
            UpdateApplicationBackground(MainTabControl1.Items.Count == 0, false);
        }

        /// <summary>
        /// Resolves the background view model name. With target group "Sales" and a defined view
        /// model "DefaultBackgroundViewModel_Sales", the result is that suffixed name; otherwise it
        /// is the base name. The result is cached only once a non-empty target group is seen, so a
        /// group set later still takes effect on the next call.
        /// </summary>
        private string GetEffectiveDefaultBackgroundViewModel()
        {
            if (_backgroundViewModelCorrectlyInitiated == true)
                return _effectiveNameOfBackgroundViewModel;
            else
            {
                _effectiveNameOfBackgroundViewModel = DefaultBackgroundViewModel;

                if (_menuHandling != null && string.IsNullOrEmpty(_menuHandling.GlobalTargetGroup) == false)
                {
                    if (
                        ViewModelDefinitionsInApplication.HasViewModel(
                            _effectiveNameOfBackgroundViewModel + "_" + _menuHandling.GlobalTargetGroup, GetEcoSpace().GetType()
                        )
                    )
                    {
                        _effectiveNameOfBackgroundViewModel = _effectiveNameOfBackgroundViewModel + "_" + _menuHandling.GlobalTargetGroup;
                    }
                    // The flag is set only inside the target-group branch; without a group, every
                    // call recomputes the name.
                    _backgroundViewModelCorrectlyInitiated = true;
                }
                return _effectiveNameOfBackgroundViewModel;
            }            
        }


        #region view and zoom        


        bool _backgroundViewModelCorrectlyInitiated = false;
        string _effectiveNameOfBackgroundViewModel;

        /// <summary>
        /// The screen currently shown in ActiveAppBackground, or null.
        /// CloseWECPOFGracefullWithCancel compares against it to stop before closing the
        /// background.
        /// </summary>
        WECPOFTabBasedScreen _defaultBackgroundWin = null;

        /// <summary>
        /// Has two modes. When the first flag is true and the background view model exists, it
        /// builds a screen through the factory, registers it with the tab logic, places it in
        /// ActiveAppBackground and hides the tab control; if the view model is missing, nothing
        /// changes. Otherwise it shows the tab control, removes any background screen and forgets
        /// it, and, when the second flag is true, mounts a fresh background screen inside the
        /// active tab instead.
        /// </summary>
        void UpdateApplicationBackground(bool showDefaultBackgroundInAppBackground, bool showDefaultBackInTab)
        {
            bool wasAccessDenied;
            WECPOFTabBasedScreen win;
            if (showDefaultBackgroundInAppBackground)
            {
                if (ViewModelDefinitionsInApplication.HasViewModel(

                    GetEffectiveDefaultBackgroundViewModel(), GetEcoSpace().GetType()
                    )
                )
                {
                    // Going through the factory applies access groups, styles and initial zoom
                    // just as it does for any other screen.
                    win = ((IWECPOFWinFactory)this).GetNewWindow(GetEcoSpace(), GetEffectiveDefaultBackgroundViewModel(), this, "", out wasAccessDenied, false, null)
                        as WECPOFTabBasedScreen;
                    _defaultBackgroundWin = win;
                    _WECPOFTabViewStackLogic.InstalledDefaultBackgroundWin = _defaultBackgroundWin;
                    ActiveAppBackground.Children.Clear();
                    ActiveAppBackground.Children.Add(win);
                    win.UpdateHeaderText();
                    // Hidden, not Collapsed, so the tab control keeps its layout space while the
                    // background covers the area.
                    MainTabControl1.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                MainTabControl1.Visibility = Visibility.Visible;
                if (ActiveAppBackground.Children.Count > 0)
                {
                    WECPOFTabBasedScreen win2 = ActiveAppBackground.Children[0] as WECPOFTabBasedScreen;
                    ActiveAppBackground.Children.Clear();
                    if (win2 != null)
                    {
                        // The old background screen is torn down later, at ApplicationIdle
                        // priority, so the teardown runs after the current event handling and
                        // layout pass instead of inside it.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                            new System.Action(() =>
                            {
                                ((IWECPOFWin)win2).TearDown();
                            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, new object[] { });
                    }
                }
                // Both references are cleared so that neither the tab logic nor the close loop
                // treats a screen as the background any more.
                _defaultBackgroundWin = null;
                _WECPOFTabViewStackLogic.InstalledDefaultBackgroundWin = null;

                if (showDefaultBackInTab)
                {
                    if (ViewModelDefinitionsInApplication.HasViewModel(

                                    GetEffectiveDefaultBackgroundViewModel(), GetEcoSpace().GetType()
                        )
                    )
                    {
                        win = ((IWECPOFWinFactory)this).GetNewWindow(GetEcoSpace(), GetEffectiveDefaultBackgroundViewModel(), this, "", out wasAccessDenied, false, null)
                            as WECPOFTabBasedScreen;
                        // Used after Ctrl+T: the new empty tab shows the background view model as
                        // its first content.
                        _WECPOFTabViewStackLogic.MountWinInActiveTabPossiblyStack(win);
                        win.UpdateHeaderText();
                    }
                }
            }
        }

        #endregion view and zoom

        #region navigation
        public void ShowNavigationButtons(bool value)
        {
        }

        public void NavigateBackUserAction()
        {
            // Passes false; NavigateBackCloseTabIfLast makes the same call with true.
            _WECPOFTabViewStackLogic.NavigateBackUserAction(false);
        }

        public void NavigateBackCloseTabIfLast()
        {
            _WECPOFTabViewStackLogic.NavigateBackUserAction(true);
        }

        public void NavigateForwardUserAction()
        {
            _WECPOFTabViewStackLogic.NavigateForwardUserAction();
        }

        public void NavigateGetSuggestedButtonState(out int currentposition, out int currentstackdepth)
        {
            _WECPOFTabViewStackLogic.NavigateGetSuggestedButtonState(out currentposition, out currentstackdepth);
        }
        #endregion navigation


        /// <summary>
        /// A TextBox Text binding updates its source on LostFocus by default, so text typed into
        /// the focused box has not reached the object yet. This pushes it explicitly. Only a
        /// focused TextBox with a binding on Text is affected.
        /// </summary>
        public void ApplyAllBindings()
        {
            if (Keyboard.FocusedElement is FrameworkElement)
            {
                FrameworkElement fe = Keyboard.FocusedElement as FrameworkElement;
                if (fe is TextBox)
                    if (BindingOperations.GetBindingExpression(fe, TextBox.TextProperty) != null)
                        BindingOperations.GetBindingExpression(fe, TextBox.TextProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Tunnelling key handler. Return is left alone for elements that use it themselves (combo
        /// items, buttons, grid cells, multi-line text, menu items). On a seeker screen without the
        /// DoNotSearchOnEnter tag, it runs the search; on other screens, it moves focus to the next
        /// element the way Tab does. On a seeker screen that has no seeker action, Return is not
        /// handled here. Ctrl alone commits pending text.
        /// </summary>
        private void RootGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            WECPOFTabBasedScreen win = _WECPOFTabViewStackLogic.CurrentWindow() as WECPOFTabBasedScreen;
            FrameworkElement originSource = e.OriginalSource as FrameworkElement;
            if (e.Key == Key.Return)
            {
                // this will open up for spesific element types, that those elements will take themselves the responsibility
                if (
                    originSource != null &&
                    (!(originSource is ComboBoxItem)) &&
                    (!(originSource is Button)) &&
                    (!(originSource is DataGridCell)) &&
                    (!(originSource is TextBoxBase && (originSource as TextBoxBase).AcceptsReturn)) &&
                    (!(originSource is MenuItem))
                    )
                {
                    if (
                        win != null &&
                        win.IsSeeker() == true &&
                        win.viewModelUC.ViewModel != null &&
                        win.viewModelUC.ViewModel.TaggedValues.GetItemByTag("DoNotSearchOnEnter") == null
                        )
                    {
                        
                        ViewModelColumn vmseekeraction = win.viewModelUC.ViewModel.GetFirstSeekerAction();
                        if (vmseekeraction != null)
                        {
                            // Focusing the seeker button takes keyboard focus away from the field
                            // being edited, which makes a LostFocus-bound TextBox write its text
                            // before ExecuteSearch reads the criteria.
                            Button b = vmseekeraction.SpawnedArtifacts["control"] as Button;
                            b.Focus();
                            win.ExecuteSearch();
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        // tab like
                        originSource.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        e.Handled = true;
                    }
                }
            }
            else
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                // Not marked handled, so the Ctrl press still reaches other controls; committing
                // here lets a following Ctrl shortcut act on the typed value.
                WecpofWinEnv.ApplyAllBindings();
            }
            else
            if (
                (e.Key == Key.W && (Keyboard.IsKeyDown(Key.LeftCtrl)||Keyboard.IsKeyDown(Key.RightCtrl))) ||
                (e.Key == Key.F4 && (Keyboard.IsKeyDown(Key.LeftCtrl)||Keyboard.IsKeyDown(Key.RightCtrl)))
               )
            {
                // Ctrl+W and Ctrl+F4 both close the current screen's tab.
                _WECPOFTabViewStackLogic.CloseTab(win);
                e.Handled = true;
            }
            else
            if (e.Key == Key.T && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {                
                // Opens a new tab, then mounts the background view model in it, because passing
                // false as the first argument selects the in-tab branch.
                _WECPOFTabViewStackLogic.AddTab(true);
                UpdateApplicationBackground(false, true);
                e.Handled = true;
            }
            else
            if(e.Key == Key.F11)
            {
                ToggleFullScreenView();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The setter changes only the flag, not the grid; the next F11 press toggles based on
        /// whatever the flag holds.
        /// </summary>
        public bool IsFullScreen { get { return _isFullScreen; } set {_isFullScreen=value;} }

        double _fullscreenReturnWidth;
        double _fullscreenReturnHeight;
        /// <summary>
        /// Collapses the first column and first row of ContentGrid to zero to give the content full
        /// space, after saving their rendered sizes. On the way back, the saved sizes are restored
        /// as absolute pixel lengths: a column that rendered 200 wide comes back as
        /// GridLength(200), even if it was star or auto sized before. The event is raised after the
        /// flag flips.
        /// </summary>
        private void ToggleFullScreenView()
        {
            if (_isFullScreen)
            {
                ContentGrid.ColumnDefinitions[0].Width = new GridLength(_fullscreenReturnWidth);
                ContentGrid.RowDefinitions[0].Height = new GridLength(_fullscreenReturnHeight);
            }
            else
            {
                _fullscreenReturnWidth = ContentGrid.ColumnDefinitions[0].ActualWidth;
                _fullscreenReturnHeight = ContentGrid.RowDefinitions[0].ActualHeight;

                ContentGrid.ColumnDefinitions[0].Width = new GridLength(0);
                ContentGrid.RowDefinitions[0].Height = new GridLength(0);
            }

            _isFullScreen = !_isFullScreen;

            if (OnFullScreenModeChanged != null)
                OnFullScreenModeChanged(this, EventArgs.Empty);
        }
        public event EventHandler<EventArgs> OnFullScreenModeChanged;

        private void RootGrid_KeyDown(object sender, KeyEventArgs e)
        {
            WECPOFTabBasedScreen win = _WECPOFTabViewStackLogic.CurrentWindow() as WECPOFTabBasedScreen;
            if (e.Key == Key.Escape)
            {                
                // Closes the current screen with false as the second argument; handled so that
                // outer handlers do not act on the same Escape.
                _WECPOFTabViewStackLogic.Close(win, false);
                e.Handled = true;
            }
        }

        
        #region WECPOFTabBasedLogic must be abstracted  ==================================================================

        public ObservableCollection<IObject> GetDragDropObjectsList()
        {
            return _DragDropObjectsList;
        }

        /// <summary>
        /// Shared list that the drag-and-drop scratch pad fills; an object appears in it at most
        /// once.
        /// </summary>
        ObservableCollection<IObject> _DragDropObjectsList;

        WECPOFTabViewStackLogic _WECPOFTabViewStackLogic;

        public WECPOFTabViewStackLogic WECPOFTabViewStackLogic
        {
            get { return _WECPOFTabViewStackLogic; }
        }

        WECPOFSkinHandling _WECPOFSkinHandling;
        public WECPOFSkinHandling WECPOFSkinHandling
        {
            get { return _WECPOFSkinHandling; }
        }


        /// <summary>
        /// Fills the given menu item directly, without clearing it first, unlike the parameterless
        /// BuildSkinsMenu.
        /// </summary>
        public void BuildSkinsMenu(MenuItem ChangeSkinMenu)
        {
            _WECPOFSkinHandling.BuildSkinsMenu(ChangeSkinMenu);
        }

        public ResourceDictionary CurrentStyleDict
        {
            get { return _WECPOFSkinHandling.CurrentStyleDict; }
        }

        
        #endregion WECPOFTabBasedLogic


        public Menu MainMenu
        {
            get
            {
                return internalMainMenu;
            }
        }

        MenuHandling _menuHandling = null;
        /// <summary>
        /// Always returns this control; assignments are ignored.
        /// </summary>
        public IWECPOFWindowEnvironment WecpofWinEnv
        {
            get { return this; }
            set { }
        }

        #region IWECPOFWindowEnvironment Members
        /// <summary>
        /// Subscribes to the async queue and exception events and to the delete service's user
        /// prompts, then mounts the drop target, shows the background in the application area and
        /// hides the error icon. The flag is set directly rather than through
        /// UseBusinessDeleteRules, since the handler was added just above.
        /// </summary>
        public void InstallMenuHandling(MenuHandling menuHandling)
        {
            _menuHandling = menuHandling;
            EcoServiceHelper.GetAsyncSupportService(_menuHandling.EcoSpace).AsyncQueueHasFormedEvent += new EventHandler(WECPOFTabBased_AsyncQueuHasFormedEvent);
            EcoServiceHelper.GetAsyncSupportService(_menuHandling.EcoSpace).AsyncQueueDissolvedEvent += new EventHandler(WECPOFTabBased_AsyncQueuDissolvedEvent);
            EcoServiceHelper.GetAsyncSupportService(_menuHandling.EcoSpace).AsyncExceptionsEvent += new EventHandler(WECPOFTabBased_AsyncExceptionsEvent);

            EcoServiceHelper.GetEcoService<IBusinessDeleteService>(_menuHandling.EcoSpace).OnInformTheUser += new EventHandler<BusinessDeleteServiceEventArgs>(WECPOFTabBased_OnInformTheUserAboutBusinessDeleteRule);
            _UseBusinessDeleteRules = true;


            InitRightSideDropTarget();            
            UpdateApplicationBackground(true, false);
            ErrorInfo.Visibility = Visibility.Collapsed;
            
        }
        
        /// <summary>
        /// Shows delete-rule messages only while UseBusinessDeleteRules holds. When the service
        /// asks, Yes lets the delete go on and any other answer stops it; otherwise the message is
        /// only shown.
        /// </summary>
        void WECPOFTabBased_OnInformTheUserAboutBusinessDeleteRule(object sender, BusinessDeleteServiceEventArgs e)
        {
            if (UseBusinessDeleteRules)
            {
                if (e.AskUserIfGoOn)
                {
                    if (MessageBox.Show(e.Message, "Warning delete", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        e.UserSaysGoOn = true;
                    else
                        e.UserSaysGoOn = false;
                }
                else MessageBox.Show(e.Message, "Warning delete", MessageBoxButton.OK);
            }
        }

        private bool _UseBusinessDeleteRules = false;
        /// <summary>
        /// The getter is true only while the flag is set and an EcoSpace exists. The setter always
        /// removes the handler before possibly adding it again, so setting true twice leaves one
        /// subscription; removing a handler that is not subscribed does nothing. The setter throws
        /// when there is no EcoSpace, whether the value is true or false.
        /// </summary>
        public bool UseBusinessDeleteRules
        {
            get
            {
                if (_menuHandling != null && _menuHandling.EcoSpace != null && _UseBusinessDeleteRules == true)
                    return true;
                return false;
            }
            set
            {
                if (_menuHandling != null && _menuHandling.EcoSpace != null)
                {
                    EcoServiceHelper.GetEcoService<IBusinessDeleteService>(_menuHandling.EcoSpace).OnInformTheUser -= new EventHandler<BusinessDeleteServiceEventArgs>(WECPOFTabBased_OnInformTheUserAboutBusinessDeleteRule);

                    if (value==true)
                        EcoServiceHelper.GetEcoService<IBusinessDeleteService>(_menuHandling.EcoSpace).OnInformTheUser += new EventHandler<BusinessDeleteServiceEventArgs>(WECPOFTabBased_OnInformTheUserAboutBusinessDeleteRule);
                    _UseBusinessDeleteRules = value;
                }
                else throw new Exception("Cannot turn on UseBusinessDeleteRules because this is not true _menuHandling.EcoSpace != null");
            }

        }

        /// <summary>
        /// Reports only the newest async exception, with each inner message on its own line. An
        /// exception "A" wrapping "B" gives the time of day, " Exception:", then "A", then "B". The
        /// text goes into the error icon's tooltip.
        /// </summary>
        void WECPOFTabBased_AsyncExceptionsEvent(object sender, EventArgs e)
        {
            List<Exception> l = EcoServiceHelper.GetAsyncSupportService(_menuHandling.EcoSpace).AsyncExceptions;
            Exception exceptionToReport = l[l.Count - 1];
            string messageToReport = DateTime.Now.TimeOfDay.ToString() + " Exception:\r\n" + exceptionToReport.Message;
            while (exceptionToReport.InnerException != null)
            {
                exceptionToReport = exceptionToReport.InnerException;
                messageToReport += "\r\n" + exceptionToReport.Message;
            }
            ErrorInfo.Visibility = Visibility.Visible;
            ErrorInfo.ToolTip = messageToReport;            
        }

        /// <summary>
        /// Shows the collected error text once in a message box, then hides the icon until the next
        /// async exception.
        /// </summary>
        private void Button_ClearErrorClick(object sender, RoutedEventArgs e)
        {
            if (ErrorInfo.ToolTip is string)
            {
                MessageBox.Show((string)(ErrorInfo.ToolTip));
            }
            ErrorInfo.Visibility = Visibility.Collapsed;
            
            
        }

        /// <summary>
        /// Busy animation follows the async queue: it is shown when a queue forms and hidden when
        /// the queue dissolves.
        /// </summary>
        void WECPOFTabBased_AsyncQueuDissolvedEvent(object sender, EventArgs e)
        {
            BusyAnimation.Visibility = Visibility.Collapsed;
        }

        void WECPOFTabBased_AsyncQueuHasFormedEvent(object sender, EventArgs e)
        {
            BusyAnimation.Visibility = Visibility.Visible;            
        }

        /// <summary>
        /// A report screen is a normal screen whose view-model control is hidden and which is
        /// marked with the report name.
        /// </summary>
        IWECPOFWin IWECPOFWinFactory.GetNewReportWindow(EcoSpace es, string viewmodel, string nameofreport, IWECPOFWindowEnvironment env, out bool wasAccessDenied)
        {
            WECPOFTabBasedScreen wECPOFWin = GetGenericWindow(es, viewmodel, env, "", out wasAccessDenied, false, null);
            wECPOFWin.viewModelUC.Visibility = Visibility.Hidden;
            wECPOFWin.SetIsReport(nameofreport);
            return wECPOFWin;
        }

        public event EventHandler<ScreenCreatedArgs> ScreenCreatedBeforePopulate;
        public event EventHandler<ScreenCreatedArgs> ScreenCreatedAfterPopulate;


        IWECPOFWin IWECPOFWinFactory.GetNewWindow(EcoSpace es, string viewModelName, IWECPOFWindowEnvironment env, string additionalReadOnlyExpression, out bool wasAccessDenied, bool newWindowIsModal, IEcoObject intendedRoot)
        {
            return GetGenericWindow(es, viewModelName, env, additionalReadOnlyExpression, out wasAccessDenied, newWindowIsModal, intendedRoot);
        }

        /// <summary>
        /// Builds a screen in a fixed order. Styles come from the environment, then handlers are
        /// told about the bare screen, then the read-only hook is attached before the view model is
        /// set so it is in place when the view model is loaded. After the view model is set, the
        /// access check may switch the screen into access-denied mode, but the screen is still
        /// returned with the out flag set. Zoom is applied and handlers are told again.
        /// </summary>
        private WECPOFTabBasedScreen GetGenericWindow(EcoSpace es, string viewModelName, IWECPOFWindowEnvironment env, 
                    string additionalReadOnlyExpression, out bool wasAccessDenied, bool newWindowIsModal,IEcoObject intendedRoot)
        {            
            WECPOFTabBasedScreen w;

            wasAccessDenied = false;
            w = new WECPOFTabBasedScreen(es);


            w.WillbeShownAsModal = newWindowIsModal;
            w.Resources = env.CurrentStyleDict;            

            if (ScreenCreatedBeforePopulate != null)
                ScreenCreatedBeforePopulate(this, new ScreenCreatedArgs() { EcoSpace = es, ViewModelName = viewModelName, Env = env, Screen = w });

            w.ViewModelUC.OnBeforeUseOfExternalExpressionForReadOnly +=
                new EventHandler<EventArgsForOnBeforeUseOfExternalExpressionForReadOnly>(
                    delegate(object sender, EventArgsForOnBeforeUseOfExternalExpressionForReadOnly e)
                    {
                        // When access groups do not enable the view model, a read-only expression
                        // of "true" makes the whole view read-only.
                        bool enabled = e.VM.EnableDueToAccessGroups(es);
                        if (enabled == false)
                            e.VM.ExternalExpressionForReadOnly = "true";
                    }
                );

            w.SetEcoSpaceAndVmName(es, viewModelName, this, additionalReadOnlyExpression);


            // The access check uses the intended root object when one is given, otherwise null.
            bool connectNow = w.ViewModelUC.ViewModel.VisibleDueToAccessGroups(es, intendedRoot != null ? intendedRoot.AsIObject() : null);
            if (connectNow == false)
            {
                w.ViewModelUC.EnterAccessDeniedMode();
                wasAccessDenied = true;
            }

            HandleInitialZoom(w, viewModelName);

            if (ScreenCreatedAfterPopulate != null)
                ScreenCreatedAfterPopulate(this, new ScreenCreatedArgs() { EcoSpace = es, ViewModelName = viewModelName, Env = env, Screen = w });


           
            
            return w;
        }

        public event EventHandler<OnUserZoomForWinTypeArgs> OnSaveUserZoomForWinType;
        public event EventHandler<OnUserZoomForWinTypeArgs> OnGetUserZoomForWinType;

        /// <summary>
        /// Starts from the view model's InitialZoom tagged value, falling back to 100 when the tag
        /// is missing or does not parse: "150" gives 150, "abc" gives 100. A host handler may then
        /// replace the value, for example with a zoom saved per view name.
        /// </summary>
        private void HandleInitialZoom(WECPOFTabBasedScreen screen, string viewModelName)
        {
            ITaggedValue tv =screen.ViewModelUC.ViewModel.TaggedValues.GetItemByTag(EcoTaggedValues.InitialZoom.Tag);
            int zoomPercentage = 100;
            if (tv != null && tv.Value!=null)
            {
                if (!int.TryParse(tv.Value, out zoomPercentage))
                    zoomPercentage = 100;
            }

            if (OnGetUserZoomForWinType != null)
            {
                OnUserZoomForWinTypeArgs e = new OnUserZoomForWinTypeArgs() { ViewName = viewModelName, ZoomPercentage = zoomPercentage };
                OnGetUserZoomForWinType(this, e);
                zoomPercentage = e.ZoomPercentage;
            }
            screen.SetZoom(zoomPercentage);
        }

        /// <summary>
        /// Raises the save event so a host can store the zoom per view model name and return it
        /// later through OnGetUserZoomForWinType.
        /// </summary>
        internal void ZoomForWindowChangedValue(string viewmodelname, int zoom)
        {
            if (OnSaveUserZoomForWinType != null)
            {
                OnSaveUserZoomForWinType(this, new OnUserZoomForWinTypeArgs() { ViewName = viewmodelname, ZoomPercentage = zoom });
            }
        }

        void IWECPOFWindowEnvironment.EnterModalState(IWECPOFWin wECPOFWin, ActionInfoToUseOnOk actionExecuteOnOk, string expressionForModelOkEnable)
        {
            wECPOFWin.EnterModalState(actionExecuteOnOk, expressionForModelOkEnable);
        }

        /// <summary>
        /// Only refreshes the header; existingInstance is always null here, so no already-open
        /// screen is reported for the root.
        /// </summary>
        void IWECPOFWindowEnvironment.RegisterRootedWindow(IEcoObject viewmodelroot, IWECPOFWin wpw, out IWECPOFWin existingInstance)
        {
            (wpw as WECPOFTabBasedScreen).UpdateHeaderText();
            existingInstance = null;
        }

        void IWECPOFWindowEnvironment.ReplaceFirstAndBringSecondForward(IWECPOFWin wpw, IWECPOFWin existingInstance)
        {
        }


        public event EventHandler<OnAddWindowArgs> OnAddWindow; 
        /// <summary>
        /// The background view model's screen is skipped so it never enters the tab stack. Other
        /// screens are announced to the host when they are tab screens, then passed to the tab
        /// logic.
        /// </summary>
        void IWECPOFWindowEnvironment.AddWindow(IWECPOFWin wECPOFWin)
        {
            if (wECPOFWin != null && wECPOFWin.ViewModelName == GetEffectiveDefaultBackgroundViewModel())
                return;
                
            if (OnAddWindow != null && wECPOFWin is WECPOFTabBasedScreen)
            {
                OnAddWindow(this, new OnAddWindowArgs() { Win = (wECPOFWin as WECPOFTabBasedScreen) });
            }

            _WECPOFTabViewStackLogic.DoWhenOnAddWindow(wECPOFWin);            
        }

        MenuHandling IWECPOFWindowEnvironment.MenuHandling { get { return _menuHandling; } }
        void IWECPOFWindowEnvironment.WindowIsClosing(IWECPOFWin wECPOFWin, out bool cancel)
        {
            // Lets CommonStuff ask about unsaved changes; cancel reports whether closing should
            // stop.
            CommonStuff.CheckAskSave(this, wECPOFWin, out cancel);
        }

        #endregion


        public IWECPOFWin CurrentWindow()
        {
            return _WECPOFTabViewStackLogic.CurrentWindow();
        }

        #region autotestingsupport

        /// <summary>
        /// you can give any classname here, or simply the name of an open window, both will be translated into the current main (only) viewmodelclass
        /// </summary>
        /// <param name="optionalviewmodelclassOrColumnThatLeadsToViewModelClass"></param>
        /// <param name="actionname"></param>
        public void AutoTestExecuteAction(string optionalviewmodelclassOrColumnThatLeadsToViewModelClass, string actionname)
        {
            AutoTestExecuteAction(optionalviewmodelclassOrColumnThatLeadsToViewModelClass, "", actionname);
        }

        /// <summary>
        /// here you can be more specific and state explicitly that the action name is for a certain class
        /// for contextaction leave this one blank
        /// </summary>
        /// <param name="optionalviewmodelclassOrColumnThatLeadsToViewModelClass"></param>
        /// <param name="classname"></param>
        /// <param name="actionname"></param>
        public void AutoTestExecuteAction(string optionalviewmodelclassOrColumnThatLeadsToViewModelClass, string classname, string actionname)
        {
            // Resolves the target view-model class from a class name in the current screen, or
            // else from a column's detail association. Actions are then matched by name: global
            // actions first, then class actions (filtered by class name when given), then context
            // actions whose root class matches, but only when no class name is given. A later
            // match replaces an earlier one, so context beats class beats global. If nothing
            // matches, nothing runs. Waits for async work before and after.
            AutoTestWaitForAsyncThread();
            IWECPOFWin iwpw = CurrentWindow();
            ViewModelClass vm = null;
            if (iwpw != null && iwpw is WECPOFTabBasedScreen)
            {                                   
                if ((iwpw as WECPOFTabBasedScreen).viewModelUC.ViewModel.AllViewModelClasses.ContainsKey(optionalviewmodelclassOrColumnThatLeadsToViewModelClass))
                    vm = (iwpw as WECPOFTabBasedScreen).viewModelUC.ViewModel.AllViewModelClasses[optionalviewmodelclassOrColumnThatLeadsToViewModelClass];

                if (vm == null)
                {
                    ViewModelColumn vmc = AutoTestFindVMColumn(optionalviewmodelclassOrColumnThatLeadsToViewModelClass, true);
                    if (vmc != null && vmc.DetailAssociation != null)
                        vm = vmc.DetailAssociation;
                }
            }


            AbstractActionRuntime vmaa = null;
            ActionsRuntime vmActionsRuntime = ViewModelDefinitionsInApplication.GetActionsRuntime(GetEcoSpace().GetType());
            foreach (GlobalActionRuntime va in vmActionsRuntime.GlobalActions)
                if (va.Name==actionname) {vmaa = va;break;}

            foreach (ClassActionRuntime va in vmActionsRuntime.ClassActions)
                if (va.Name == actionname && (string.IsNullOrEmpty(classname) || classname == va.ClassToPerformActionOn_Name)) { vmaa = va; break; }
            
            if (string.IsNullOrEmpty(classname))
            {
                foreach (ContextActionRuntime va in vmActionsRuntime.ContextActions)
                    if (va.Name == actionname)
                    {
                        if (vm != null)
                        {
                            if (vm.ViewModel.RootViewModelClass.Name == va.ViewModelContext_Name)
                            {
                                vmaa = va; break;
                            }
                        }
                    }
            }

            if (vmaa != null)
                _menuHandling.ExecuteAction(vmaa, vm);

            AutoTestWaitForAsyncThread();            
        }



        public ViewModelColumn AutoTestFindVMColumn(string name)
        {
            return AutoTestFindVMColumn(name, false);
        }

        /// <summary>
        /// Scans the columns of all view-model classes on the current screen and returns the first
        /// whose name matches. When none matches, it returns null if allowed; otherwise it throws
        /// with the view name, or "???" when there is no current screen.
        /// </summary>
        public ViewModelColumn AutoTestFindVMColumn(string name, bool nullreturnisok)
        {
            IWECPOFWin iwpw = CurrentWindow();
            if (iwpw != null && iwpw is WECPOFTabBasedScreen)
            {
                foreach (ViewModelClass vm in (iwpw as WECPOFTabBasedScreen).viewModelUC.ViewModel.AllViewModelClasses.Values)
                {
                    foreach (ViewModelColumn coldef in vm.Columns)
                    {
                        if (coldef.Name == name)
                        {
                            return coldef;
                        }
                    }
                }
            }
            string wname = "???";
            if (iwpw != null && iwpw.ViewModelName != null)
                wname = iwpw.ViewModelName;
            if (nullreturnisok) return null; else throw new Exception("Did not find " + name + " in " + wname);
        }

        public string AutoTestGetTextInTextField(string name)
        {
            ViewModelColumn w = AutoTestFindVMColumn(name);
            // Returns an empty string when the column's control is not a TextBox; a missing column
            // throws inside AutoTestFindVMColumn.
            if ((w.SpawnedArtifacts["control"] as Control) is TextBox) return (w.SpawnedArtifacts["control"] as TextBox).Text; else return "";
        }
        public void AutoTestSetTextInTextField(string name,string value)
        {
            ViewModelColumn w = AutoTestFindVMColumn(name);
            if ((w.SpawnedArtifacts["control"] as Control) is TextBox) (w.SpawnedArtifacts["control"] as TextBox).Text = value;
            AutoTestWaitForAsyncThread();
        }

        public void AutoTestSetSelectCombo(string name, int index)
        {
            ViewModelColumn w = AutoTestFindVMColumn(name);
            if ((w.SpawnedArtifacts["control"] as Control) is ComboBox) (w.SpawnedArtifacts["control"] as ComboBox).SelectedIndex = index;
            AutoTestWaitForAsyncThread();
        }

        public void AutoTestClickButton(string buttonName)
        {
            ViewModelColumn w = AutoTestFindVMColumn(buttonName);
            // Only an action column whose control is a Button is clicked; the raised Click event
            // goes through the button's normal handlers.
            if (w.IsAction && (w.SpawnedArtifacts["control"] as Control) is Button)            
                (w.SpawnedArtifacts["control"] as Button).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));                       
            AutoTestWaitForAsyncThread();
        }

        /// <summary>
        /// Flushes pending display updates, queues a marker task on the async service, then pumps
        /// the dispatcher every 100 ms until that marker has run. Pumping lets work dispatched back
        /// to the UI thread proceed while the test waits.
        /// </summary>
        public void AutoTestWaitForAsyncThread()
        {
            bool beenhere = false;
            DisplayQueue.DisplayAll();
            EcoServiceHelper.GetAsyncSupportService(GetEcoSpace()).PerformTaskAsync(new System.Action(delegate()
            {
                beenhere = true;
            }));
            while (beenhere==false)
            {
                Thread.Sleep(100);
                DoEvents();
            }
        }


        public void AutoTestCloseCurrentWindow()
        {
            AutoTestWaitForAsyncThread();
            IWECPOFWin iwpw = CurrentWindow();
            if (iwpw != null && iwpw is WECPOFTabBasedScreen)
            {
                this.WECPOFTabViewStackLogic.Close(iwpw as WECPOFTabBasedScreen, false);
            }
            AutoTestWaitForAsyncThread();
        }


        public void BringUpViewWithRoot(string viewname, string externalid)
        {
            BringUpViewWithRoot(viewname, externalid, new Dictionary<string, string>(), false);
        }

        public void BringUpViewWithRoot(string viewname, string externalid, bool inNewTab)
        {
            BringUpViewWithRoot(viewname, externalid, new Dictionary<string, string>(), inNewTab);
        }

        /// <summary>
        /// Resolves the external id through the async service, then dispatches all UI work to the
        /// main thread. A name with the "R:" prefix opens a report: "R:Invoice" opens report
        /// "Invoice" for the object's class. Otherwise, reference variables are filled from ids, a
        /// new tab is opened if requested, and the view is brought up with the object as root.
        /// </summary>
        public void BringUpViewWithRoot(string viewname, string externalid, Dictionary<string, string> variablevaluesAsStrings, bool inNewTab)
        {
            EcoServiceHelper.GetAsyncSupportService(GetEcoSpace()).PerformTaskNowIfInAsyncThread(new System.Action(delegate()
            {
                // f the external id is invalid an exception will occur here (as it is sensed by the
                // generated constructor, so lets put this in an action to push it onto the sync thread
                IObject obj = EcoServiceHelper.GetExternalIdService(GetEcoSpace()).ObjectForId(externalid);
                EcoServiceHelper.GetAsyncSupportService(GetEcoSpace()).DispatchTaskToMainThread(new System.Action(delegate()
                {
                    if (viewname.StartsWith("R:"))
                    {
                        // then its a report
                        WecpofWinEnv.MenuHandling.BringUpReport(obj.UmlClass.AsStandardReflectionType(), viewname.Substring(2), obj);
                    }
                    else
                    {
                        // Since it may rightfully be behind a reference does not mean it has been assigned.
                        // This is sad, but to avoid redesign of our epc framework we do it anyway
                        foreach (KeyValuePair<string, string> vv in variablevaluesAsStrings)
                        {
                            // Only reference variables are assigned here, and only when the
                            // object's UmlType equals the variable's type exactly; an object of a
                            // subclass is left unassigned.
                            if (vv.Key != null && vv.Value != null)
                            {
                                IExternalVariable ev = GetEcoSpace().GetExternalVariableService().GetExternalVariable(vv.Key);
                                if (ev != null && ev.Element != null && ev.Element.IsReference)
                                {
                                    IObject ieo = EcoServiceHelper.GetEcoService<IExternalIdService>(GetEcoSpace()).ObjectForId(vv.Value);
                                    if (ieo != null)
                                    {
                                        if (ieo.UmlType == ev.Element.UmlType)
                                            ev.Element.Assign(ieo);
                                    }
                                }
                            }
                        }

                        if (inNewTab)
                            WECPOFTabViewStackLogic.AddTab(true);
                        WecpofWinEnv.MenuHandling.BringUpView(viewname, obj, variablevaluesAsStrings);
                    }
                }));
            }));
        }


        /// <summary>
        /// Pushes a nested dispatcher frame that ends when an ApplicationIdle callback runs, so all
        /// pending work at higher priority, including input and rendering, is processed before
        /// returning.
        /// </summary>
        internal static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        internal static object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }
        #endregion


        /// <summary>
        /// Closes current screens one at a time until the user cancels, the current window is not a
        /// tab screen, or the background screen is reached; reaching the background returns with
        /// cancel still false.
        /// </summary>
        public void CloseWECPOFGracefullWithCancel(out bool cancel)
        {
            cancel = false;
            while (!cancel && WecpofWinEnv != null && this.WECPOFTabViewStackLogic != null &&
                        WecpofWinEnv.CurrentWindow() is WECPOFTabBasedScreen)
            {
                if (WecpofWinEnv.CurrentWindow() == _defaultBackgroundWin)
                    return;

                this.WECPOFTabViewStackLogic.Close(WecpofWinEnv.CurrentWindow() as WECPOFTabBasedScreen, false, out cancel);
            }
        }

        /// <summary>
        /// Each WorkTrailInfo method only raises OnWorkTrailInfo with its own kind and details;
        /// nothing happens without a subscriber.
        /// </summary>
        public void WorkTrailInfo_Seek(string vmname)
        {
            if (OnWorkTrailInfo != null)
                OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.Seek, ViewModelName=vmname});
        }

        public void WorkTrailInfo_ModalOk(string vmname)
        {
            if (OnWorkTrailInfo != null)
                OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.ModalOk, ViewModelName = vmname });
        }

        public void WorkTrailInfo_ModalCancel(string vmname)
        {
            if (OnWorkTrailInfo != null)
                OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.ModalCancel, ViewModelName = vmname });
        }

        public void WorkTrailInfo_ExecuteAction(string vmname, AbstractActionRuntime aa)
        {
            if (OnWorkTrailInfo != null)
                OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.ExecuteAction, ViewModelName = vmname, Action = aa });
        }

        public void WorkTrailInfo_BringUpReport(string vmname, string reportname, IObject rootobject)
        {
            if (OnWorkTrailInfo != null)
                OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.BringUpReport, ViewModelName = vmname, ReportName=reportname, RootObject = rootobject });
        }

        public void WorkTrailInfo_BringUpView(string vmname, IObject rootobject)
        {
            if (OnWorkTrailInfo != null)
                OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.BringUpView, ViewModelName = vmname, RootObject = rootobject });
        }

        public void WorkTrailInfo_Save(string vmname)
        {
            if (OnWorkTrailInfo != null)
                OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.Save, ViewModelName = vmname });
        }

        public void WorkTrailInfo_Close(string vmname)
        {
            if (OnWorkTrailInfo != null)
                OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.Close, ViewModelName = vmname });
        }

        public void WorkTrailInfo_Cancel(string vmname)
        {
            if (OnWorkTrailInfo != null)
                OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.Cancel, ViewModelName = vmname});
        }

        public void WorkTrailInfo_EalAction(string vmname, string expression)
        {
            if (OnWorkTrailInfo != null)
                OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.EalAction, ViewModelName = vmname, Expression=expression});
        }

        public event EventHandler<WorkTrailArgs> OnWorkTrailInfo;


        /// <summary>
        /// Shows the animation and pumps the dispatcher once so it is drawn before synchronous work
        /// blocks the UI thread.
        /// </summary>
        internal void StartBusyAninmation()
        {
            BusyAnimation.Visibility = Visibility.Visible;
            DoEvents();
        }


        

        /// <summary>
        /// Hides the animation only when no async tasks remain. The count is read under a lock on
        /// the task list itself, to keep it consistent with other threads using the same lock.
        /// </summary>
        internal void BusyAninmationConsiderStop()
        {
            IAsyncSupportService asyncSupport = EcoServiceHelper.GetAsyncSupportService(_menuHandling.EcoSpace);
            int todoCount;
            lock (asyncSupport.AsyncTasksTodo)
            {
                todoCount=asyncSupport.AsyncTasksTodo.Count;
            }
            if (todoCount==0)
                BusyAnimation.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Header updates are forwarded to the host only when a panel is given.
        /// </summary>
        public void NotifyHeaderUpdate(IWECPOFWin screen, StackPanel sp)
        {
            if (sp != null)
            {
                if (OnNotifyHeaderUpdate != null)
                    OnNotifyHeaderUpdate(this, new HeaderUpdateEventArgs() { Screen = screen, StackPanel = sp });
            }
        }

        public event EventHandler<HeaderUpdateEventArgs> OnNotifyHeaderUpdate;


        /// <summary>
        /// A host handler may swap the root object through args.Obj; the ref parameter passes the
        /// replacement back to the caller. Null objects, or objects with no IObject, are passed
        /// through untouched.
        /// </summary>
        public void NewRootObjectInspect(IWECPOFWin screen, ref IEcoObject ieo)
        {
            if (ieo != null && ieo.AsIObject() != null)
            {
                if (OnNewRootObjectInspect != null)
                {
                    NewRootObjectInspectEventArgs args = new NewRootObjectInspectEventArgs() { Screen = screen, Obj = ieo };
                    OnNewRootObjectInspect(this, args);
                    ieo = args.Obj;
                }
            }
        }

        public event EventHandler<NewRootObjectInspectEventArgs> OnNewRootObjectInspect;
    }
}
