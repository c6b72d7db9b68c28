/*
 * Hosts one named view model over an ECO space as a window inside a window environment, which
 * handles menus, work-trail logging, report styles and closing. Each instance takes a fresh Guid
 * and enters that dirty-list context, and enters it again on every focus, so SaveContext writes
 * only objects changed while this window was current. The constructor wires view-model events and
 * context menus and sets IsSeeker. Action clicks go either to SearchLogic or to the environment's
 * menu handling. A modal mode shows OK/Cancel buttons, and a report mode hides the view model and
 * adds a report viewer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Eco.ViewModel.Runtime;
using Eco.UmlRt;
using Eco.ObjectRepresentation;
using Eco.Handles;
using Eco.Services;
using Eco.WPF;
using Eco.Actions;
using Eco.ViewModel;
using Eco.Actions.Runtime;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace WECPOFLogic
{		
    public partial class WECPOFWin : UserControl, IWECPOFWin
    {
        /// <summary>
        /// Base constructor: creates the identity and enters its dirty-list context in the given
        /// space, so changes made while the view is being built are tracked under this window.
        /// </summary>
        public WECPOFWin(EcoSpace es)
        {
            InitializeComponent();
            // Identity must be set before EnterContext, because the context is keyed on it.
            Identity = Guid.NewGuid();
            EcoServiceHelper.GetDirtyListForContextService(es).EnterContext(Identity);
            this.GotFocus += new RoutedEventHandler(WECPOFWin_GotFocus);
        }

        /// <summary>
        /// Focus re-enters this window's context, so later edits count toward whichever window last
        /// got focus; the null check skips this while ViewModelUC has no space.
        /// </summary>
        void WECPOFWin_GotFocus(object sender, RoutedEventArgs e)
        {
            if (GetEcoSpace() != null)
                EcoServiceHelper.GetDirtyListForContextService(GetEcoSpace()).EnterContext(Identity);
        }

        /// <summary>
        /// Gives the root view-model class identity, or an empty string when no view model was
        /// resolved for the name.
        /// </summary>
        public string ViewModelIdentity
        {
            get
            {
                if (ViewModelUC.ViewModel != null)
                    return ViewModelUC.ViewModel.RootViewModelClass.Identity;
                else
                    return "";
            }
        }

        public Guid Identity
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Saves only the dirty objects recorded under this window's Identity; changes tracked
        /// under other windows' contexts stay unsaved.
        /// </summary>
        public void SaveContext()
        {
            IObjectList dirty = EcoServiceHelper.GetDirtyListForContextService(GetEcoSpace()).GetContextDirtyList(Identity);
            EcoServiceHelper.GetPersistenceService(GetEcoSpace()).UpdateDatabaseWithList(dirty);
        }

        /// <summary>
        /// Set true by the constructor when any view-model class is used for seeker columns.
        /// </summary>
        public bool IsSeeker
        {
            get;
            internal set;
        }                

        public string ViewModelName
        {
            get;set;
        }

        /// <summary>
        /// Maps each hooked context menu to the view-model class whose actions fill it. The opening
        /// handler indexes this directly, so each hook is added here in the same step.
        /// Dictionary.Add throws if two controls share one ContextMenu instance.
        /// </summary>
        Dictionary<ContextMenu, ViewModelClass> _spawnedMenus = new Dictionary<ContextMenu,ViewModelClass>();

        /// <summary>
        /// Order matters: the space is set before the view model name, ViewModel is read only after
        /// the name is assigned, and the window registers with the environment before that.
        /// </summary>
        public WECPOFWin(EcoSpace es, string viewModelName, IWECPOFWindowEnvironment env):this(es)
        {
            _winEnv = env;
            ViewModelName = viewModelName;
            ModalButtonsStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            // Row 1 holds the modal buttons; a zero height hides the row until EnterModalState
            // sets it to Auto.
            ContentGrid.RowDefinitions[1].Height = new System.Windows.GridLength(0d);
            ViewModelUC.OnColumnUIApplyStyle += new EventHandler<OnColumnUIApplyStyleArgs>(ViewModelUC_OnColumnUIApplyStyle);
            ViewModelUC.EcoSpaceType = es.GetType();
            ViewModelUC.SetEcoSpace(es);
            _winEnv.AddWindow(this);
            ViewModelUC.ViewModelName = ViewModelName;

            if (ViewModelUC.ViewModel != null)
            {
                // The root starts as a typed null reference of the root class, so the view has a
                // type before SetRoot supplies a real object.
                ViewModelUC.RootObject = EcoServiceHelper.GetVariableFactoryService(es).CreateTypedNullReference(ViewModelUC.ViewModel.RootViewModelClass.IClass as IClass);
                ViewModelUC.ViewModel.OnViewModelActionExecute += new EventHandler<OnViewModelActionExecuteEventArgs>(ViewModel_OnViewModelActionExecute);
                ViewModelUC.ViewModel.OnViewModelActionPopulate += new EventHandler<OnViewModelActionPopulateEventArgs>(ViewModel_OnViewModelActionPopulate);                
            }
            ViewModelUC.OnDoubleClickInGrids += new EventHandler<OnDoubleClickInGridsArgs>(ViewModelUC_OnDoubleClickInGrids);
            if (_winEnv.MenuHandling != null && ViewModelUC.ViewModel != null)
            {
                // The root object menu is registered only when the environment supplies menu
                // handling.
                _spawnedMenus.Add(RootObjectMenu.ContextMenu, ViewModelUC.ViewModel.RootViewModelClass);
                RootObjectMenu.ContextMenuOpening += new ContextMenuEventHandler(ContextMenu_ContextMenuOpening);
            }
            if (ViewModelUC.ViewModel != null)
            {                     
                Control gridControl;
                // Grid classes hook their spawned grid's context menu. Other classes hook combo
                // box columns whose pick list has a detail association, keyed to that association,
                // and then ask the menu handler to populate for the class with no menu.
                foreach (ViewModelClass viewModelClass in ViewModelUC.ViewModel.AllViewModelClasses.Values)
                {
                    if (viewModelClass.UsedForSeekerColumns)
                    {
                        IsSeeker = true;                        
                    }
                    if (viewModelClass.DisplayAsGrid)
                    {
                        if (viewModelClass.RootColumn.SpawnedArtifacts.ContainsKey("grid"))
                        {
                            gridControl = viewModelClass.RootColumn.SpawnedArtifacts["grid"] as Control;
                            if (gridControl != null && gridControl.ContextMenu != null)
                            {
                                _spawnedMenus.Add(gridControl.ContextMenu, viewModelClass);
                                gridControl.ContextMenuOpening += new ContextMenuEventHandler(ContextMenu_ContextMenuOpening);
                            }
                        }
                    }
                    else
                    {
                        foreach (ViewModelColumn vmc in viewModelClass.Columns)
                        {
                            if (vmc.SpawnedArtifacts.ContainsKey("control") && vmc.SpawnedArtifacts["control"] is ComboBox)
                                if (vmc.ColumnForPickList != null && vmc.ColumnForPickList.DetailAssociation != null)
                                {
                                    gridControl = vmc.SpawnedArtifacts["control"] as Control;
                                    if (gridControl != null && gridControl.ContextMenu != null)
                                    {
                                        _spawnedMenus.Add(gridControl.ContextMenu, vmc.ColumnForPickList.DetailAssociation);
                                        gridControl.ContextMenuOpening += new ContextMenuEventHandler(ContextMenu_ContextMenuOpening);
                                    }
                                }
                        }
                        if (_winEnv.MenuHandling != null)
                            _winEnv.MenuHandling.ContextMenuPopulateBasedOnViewModelClass(viewModelClass, this, null);
                    }
                }
            }
            UpdateHeaderText();
            // Lock to this height
            this.Measure(new Size(double.MaxValue, double.MaxValue));
            this.MinHeight = this.DesiredSize.Height;
            this.MinWidth = this.DesiredSize.Width;
        }

        /// <summary>
        /// Rebuilds the menu from scratch on every opening, using the class mapped in _spawnedMenus
        /// and the target object that menu handling reports for it. If nothing was added, the event
        /// is marked handled so an empty menu does not show. e is null when RootObjectMenu_Click
        /// calls this.
        /// </summary>
        void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (_winEnv.MenuHandling == null)
                return;
            ContextMenu menu = (sender as Control).ContextMenu;
            menu.Items.Clear();
            ViewModelClass vmc = _spawnedMenus[menu];
            IEcoObject target = _winEnv.MenuHandling.GetTargetObjectForAction(vmc);
            _winEnv.MenuHandling.ContextMenuPopulateBasedOnViewModelClass(vmc, this, menu, target);
            if (menu.Items.Count == 0)
            {
                if (e != null)
                    e.Handled = true;
            }
        }        

        /// <summary>
        /// A grid double-click runs the first enabled action on the element's type that brings up a
        /// view model, aimed at the clicked class's current object, and marks the event handled.
        /// </summary>
        void ViewModelUC_OnDoubleClickInGrids(object sender, OnDoubleClickInGridsArgs e)
        {
            if (e.Element != null && e.ViewModelClass != null)
            {
                _winEnv.MenuHandling.ExecuteFirstEnabledActionOnClassThatBringsUpViewModel(e.Element.UmlType, e.ViewModelClass, _winEnv.MenuHandling.GetTargetObjectForAction(e.ViewModelClass));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Columns without an abstract action are logged as a seek and left to the standard
        /// implementation, except seek actions, which run ExecuteSearch instead. Columns with an
        /// action are logged and always suppress standard handling.
        /// </summary>
        void ViewModel_OnViewModelActionExecute(object sender, OnViewModelActionExecuteEventArgs e)
        {
            AbstractActionRuntime ara = e.ViewModelColumn.GetAbstractAction();
            if (ara == null)
            {
                _winEnv.WorkTrailInfo_Seek(_winEnv.CurrentWindow() != null ? _winEnv.CurrentWindow().ViewModelName : "");
                e.ContinueWithStandardImplementation = true; 
                if (e.ViewModelColumn.IsSeekAction())
                {
                    ExecuteSearch();
                    e.ContinueWithStandardImplementation = false;
                }
            }
            else
            {
                _winEnv.WorkTrailInfo_ExecuteAction(_winEnv.CurrentWindow() != null ? _winEnv.CurrentWindow().ViewModelName : "", ara);
                e.ContinueWithStandardImplementation = false;
                // The action runs against the object returned by the class's
                // FunctionToFindCurrent; when that function is null, nothing runs after logging.
                if (e.ViewModelColumn.ViewModelClass.FunctionToFindCurrent != null)
                   _winEnv.MenuHandling.ExecuteAction(e.ViewModelColumn.ViewModelClass.FunctionToFindCurrent(e.ViewModelColumn.ViewModelClass) as IEcoObject, ara, GetEcoSpace(), e.ViewModelColumn.ViewModel, _winEnv);
            }
        }

        void ViewModelUC_OnColumnUIApplyStyle(object sender, OnColumnUIApplyStyleArgs e)
        {
            
        }

        private IWECPOFWindowEnvironment _winEnv;                
        
        public EcoSpace GetEcoSpace()
        {
            return ViewModelUC.EcoSpace;
        }

        /// <summary>
        /// Search state kept between searches in this window and passed by reference, so
        /// SearchLogic can update it on each call.
        /// </summary>
        private int _searchbatch = 1;
        private List<object> _oldseekvalues = null;
        void ExecuteSearch()
        {
            try
            {
                List<ViewModelClass> seekerVMCInEffect;
                SearchLogic.ExecuteSearch(GetEcoSpace(), ViewModelUC.ViewModel, ref _searchbatch, ref _oldseekvalues, out seekerVMCInEffect, 100);
            }
            catch (Exception x)
            {
                // Search errors appear as a message box instead of propagating into the action
                // event.
                MessageBox.Show(x.Message, "Search failed", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Keeps existing action items and suppresses the auto form action when the view model
        /// populates its actions.
        /// </summary>
        void ViewModel_OnViewModelActionPopulate(object sender, OnViewModelActionPopulateEventArgs e)
        {
            e.ClearOldItems = false;
            e.AddAutoFormAction = false;
        }       

        private bool _isReport = false;
        private ReportViewer _ReportViewer;
        private string _reportName;

        /// <summary>
        /// Renders the current root object as a report, with the name stored by SetReport.
        /// </summary>
        void IWECPOFWin.InitReport(string repname)
        {
            PerformReport(ViewModelUC.RootObject);
        }

        /// <summary>
        /// Changing the root also refreshes the header.
        /// </summary>
        public void SetRoot(IEcoObject viewmodelroot)
        {
            ViewModelUC.RootObject = viewmodelroot;
            UpdateHeaderText();
        }

        public IEcoObject GetRoot()
        {
            return ViewModelUC.RootObject;
        }

        /// <summary>
        /// The header is the view-model name, plus " : " and the root's default string when that
        /// differs from ToString(). For example, name "Order" and representation "42" give "Order :
        /// 42".
        /// </summary>
        private void UpdateHeaderText()
        {
            HeaderTextBox.Text = ViewModelUC.ViewModelName;
            if (ViewModelUC.RootObject != null && ViewModelUC.RootObject.AsIObject().AsObject != null && ViewModelUC.RootObject.AsIObject().DefaultStringRepresentation != ViewModelUC.RootObject.AsIObject().AsObject.ToString())
                HeaderTextBox.Text += " : " + ViewModelUC.RootObject.AsIObject().DefaultStringRepresentation;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing is left to the environment; the cancel flag it returns is not read here.
        /// </summary>
        public void Close()
        {
            bool isCancelled;
            _winEnv.WindowIsClosing(this, out isCancelled);
        }

        public ActionInfoToUseOnOk ActionExecuteOnOk { get; private set; }

        /// <summary>
        /// Shows the OK/Cancel row by giving it Auto height, and stores the action and expression
        /// for later.
        /// </summary>
        public void EnterModalState(ActionInfoToUseOnOk actionExecuteOnOk, string expressionForModelOkEnable)
        {
            ContentGrid.RowDefinitions[1].Height = new System.Windows.GridLength(0d, GridUnitType.Auto);
            ModalButtonsStackPanel.Visibility = System.Windows.Visibility.Visible;
            ActionExecuteOnOk = actionExecuteOnOk;
            ExpressionForModelOkEnable = expressionForModelOkEnable;
        }

        /// <summary>
        /// OK runs the stored action through menu handling; on failure it shows a message, and the
        /// window closes either way.
        /// </summary>
        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            if (_winEnv != null)
            {
                try
                {
                    _winEnv.MenuHandling.ExecuteModalOkAction(this, ActionExecuteOnOk);
                }
                catch (Exception x)
                {
                    MessageBox.Show("Problem with ExecuteModalOkAction " + x.Message);
                }
                Close();
            }
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the root object menu on an ordinary click: populates it as the opening handler
        /// would, then shows it anchored to the button. It returns early when no menu was
        /// registered for it.
        /// </summary>
        private void RootObjectMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!_spawnedMenus.ContainsKey(RootObjectMenu.ContextMenu))
                return;
            ContextMenu_ContextMenuOpening(RootObjectMenu, null);
            RootObjectMenu.ContextMenu.StaysOpen = true;
            RootObjectMenu.ContextMenu.PlacementTarget = RootObjectMenu;
            RootObjectMenu.ContextMenu.IsOpen = true;
        }

        public bool IsReport
        {
            get
            {
                return _isReport;
            }
        }

        /// <summary>
        /// Needs a root object plus the space and its type. Each call creates a new viewer, sets
        /// the root, passes external variables when a view model exists, and adds the viewer to
        /// ContentGrid.
        /// </summary>
        internal void PerformReport(IEcoObject obj)
        {
            if (obj != null && ViewModelUC.EcoSpace != null && ViewModelUC.EcoSpaceType != null)
            {
                _ReportViewer = new ReportViewer();
                ViewModelUC.RootObject = obj;
                IExternalVariableList ievl = null;
                if (ViewModelUC.ViewModel != null)
                    ievl = ViewModelUC.ViewModel.GetIExternalVariableList();
                _ReportViewer.PerformReport(obj, ievl, ViewModelUC.EcoSpaceType, ViewModelUC.EcoSpace, _reportName, _winEnv.CurrentStyleDict);
                ContentGrid.Children.Add(_ReportViewer);
            }
        }

        /// <summary>
        /// Enters report mode: hides the view-model control and stores the name that PerformReport
        /// passes to the viewer, so it must run first.
        /// </summary>
        internal void SetReport(string nameofreport)
        {
            this.ViewModelUC.Visibility = System.Windows.Visibility.Collapsed;
            _isReport = true;
            _reportName = nameofreport;
        }

        /// <summary>
        /// Bringing this window to the front means to remove it and then to add it to the end again
        /// </summary>
        /// <param name="env"></param>
        public void BringToFront(IWECPOFWindowEnvironment env)
        {
            (env as System.Windows.Controls.Canvas).Children.Remove(this);
            (env as System.Windows.Controls.Canvas).Children.Add(this);
            // Focus raises GotFocus when it succeeds, which re-enters this window's dirty-list
            // context.
            this.Focus();
        }

        /// <summary>
        /// Detaches the control from the environment, treated as a Canvas, without other cleanup.
        /// </summary>
        public void RemoveFromWinEnvironment(IWECPOFWindowEnvironment wECPOFWindowEnvironment)
        {
            (wECPOFWindowEnvironment as System.Windows.Controls.Canvas).Children.Remove(this);
        }

        /// <summary>
        /// Delegates teardown to the hosted view-model control.
        /// </summary>
        public void TearDown()
        {
            ViewModelUC.Teardown();
        }

        /// <summary>
        /// Gives the external variables of the current view model.
        /// </summary>
        public IExternalVariableList GetVariables()
        {
            return ViewModelUC.ViewModel.GetIExternalVariableList();
        }

        /// <summary>
        /// Set by EnterModalState together with ActionExecuteOnOk.
        /// </summary>
        public string ExpressionForModelOkEnable { get; set; }
    }
}
