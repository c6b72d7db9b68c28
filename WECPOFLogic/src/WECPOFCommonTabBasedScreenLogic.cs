/*
 * Connects an Eco view-model user control, hosted in a tab-based screen, to the surrounding window
 * environment. The constructor hooks view-model actions, grid and combobox context menus, focus,
 * selection and key events. Refreshes of the header text, the side command buttons and the
 * constraint feedback are put on DisplayQueue and coalesced by flags. EventSubscriber
 * subscriptions on the dirty list and on constraints start the next refresh and are re-armed each
 * time a refresh runs. Seeker view models also get search execution, a growing result limit, and
 * new objects added to vSeekerResult. TearDown releases commands and menus, and the modal buttons
 * ignore clicks after it.
 */
using System.Collections.Generic;
using System.Linq;

using Eco.Handles;
using Eco.ViewModel.Runtime;
using Eco.ViewModel.WPF;
using Eco.ObjectRepresentation;
using Eco.Subscription;
using Eco.WPF;
using Eco.UmlRt;
using Eco.Actions.Runtime;
using Eco.Services;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System;
using System.Security;
using System.Xml.Serialization;

using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Automation;
using Eco.Persistence;

namespace WECPOFLogic {
    /// <summary>
    /// One instance serves one WECPOFTabBasedScreen and the ViewModelWPFUserControl inside it. Most
    /// work is triggered by WPF or Eco events and is deferred rather than done in the handler, so a
    /// burst of notifications produces a single rebuild.
    /// </summary>
    public class WECPOFCommonTabBasedScreenLogic {
        /// <summary>
        /// Set to null by TearDown; UpdateHeaderTextAndButtonsAndCheckDeletetionOfRoot and its
        /// queued pass test it so that no refresh runs after teardown.
        /// </summary>
        private IWECPOFWindowEnvironment _winEnv;
        private EcoSpace _es;
        private string _viewModelName;
        private ViewModelWPFUserControl viewModelUC;
        private WECPOFTabBasedScreen _WECPOFTabBasedScreen;
        private EventSubscriber _subsForConstraints;
        /// <summary>
        /// All loaded instances of the seeker result's class. Its ValueChanged event drives the
        /// search for newly created objects; it stays null for non-seekers or when vSeekerResult is
        /// not an object list.
        /// </summary>
        private IObjectList _allLoaded;
        /// <summary>
        /// The list held in the OCL variable vSeekerResult; newly created matching objects are
        /// appended to it.
        /// </summary>
        private IObjectList _seekerresultlist;
        /// <summary>
        /// True while a SearchForNewObjectsAndPossiblyAddThem pass is queued, so repeated
        /// ValueChanged events queue only one pass.
        /// </summary>
        private bool _invalidatedTheSearchForNewObjects;
        private bool _isTornDown;
        /// <summary>
        /// The grid or combobox that most recently got focus, or changed selection while focused.
        /// Its context menu decides which extra view model class gets side buttons.
        /// </summary>
        private Control _bestguessfocusedcontrol;
        private EventSubscriber _subs;
        /// <summary>
        /// When set, the screen closes itself on a refresh that finds this object deleted.
        /// </summary>
        private IObject _rootobjectToSuperwise;
        /// <summary>
        /// Set for the duration of the queued header refresh so a nested call returns at once
        /// instead of rebuilding the panels inside the running rebuild.
        /// </summary>
        private bool _reEntryGuard;
        private StackPanel _stackPanelForConstraints;
        /// <summary>
        /// Maps each context menu that this screen repopulates to the ViewModelClass whose actions
        /// fill it. Menus not in this map are ignored on opening and are not torn down.
        /// </summary>
        private Dictionary<ContextMenu, ViewModelClass> _spawnedMenus = new Dictionary<ContextMenu,ViewModelClass>();
        /// <summary>
        /// Actions of the command buttons currently shown in the side panel; cleared whenever the
        /// panel is rebuilt or there is no current window.
        /// </summary>
        private List<AbstractActionRuntime> _RightCommandPanelCommandsDefs = new List<AbstractActionRuntime>();
        /// <summary>
        /// Created only when modal buttons are built; IsOkEnabled reads its enabled state.
        /// </summary>
        private Button _theOkButton;
        /// <summary>
        /// This bool is only needed when we want to invalidate the subscription-pool, but from a notification within the same pool.
        /// In that case we cant invalidate the subscription directly, but we signal with this bool that we want to do that
        /// as soon as we are out of the notification from the subscriber again.
        /// </summary>
        private bool _subsForConstraintsUpdated = true;
        /// <summary>
        /// Classes tagged AlwaysShowActions; DoContextButtons gives them buttons whatever control
        /// has focus.
        /// </summary>
        private List<ViewModelClass> _viewModelClassesThatAlwaysShouldShowCommands = new List<ViewModelClass>();
        /// <summary>
        /// Needed to see how many additions are handled by the event "AllLoaded_ValueChanged" in _allLoaded.
        /// </summary>
        private int _lastHandledAllLoaded = 0;
        /// <summary>
        /// Maps each hooked grid to its Items collection, so the CollectionChanged handler can find
        /// the grid from the collection that raised the event.
        /// </summary>
        private Dictionary<DataGrid, INotifyCollectionChanged> _allGridsCatchNewObjects = new Dictionary<DataGrid, INotifyCollectionChanged>();
        /// <summary>
        /// Set when a header refresh is queued and cleared when the queued pass gets past its guard
        /// checks; while set, further requests are dropped.
        /// </summary>
        private bool _UpdateHeaderAlreadyPending = false;
        /// <summary>
        /// Refilled by CheckConstraints, drawn by RenderConstraintsForWindow; the errors also gate
        /// saving in CheckIfSaveReallyIsOkDueToPotentialErrors.
        /// </summary>
        private List<string> _errors = new List<string>();
        private List<string> _warnings = new List<string>();
        private List<string> _info = new List<string>();
        /// <summary>
        /// Both subscribers are created before anything can notify them. The user control gets its
        /// EcoSpace type, view model name and EcoSpace before its ViewModel is read, and the screen
        /// is added to the window environment before the first refresh, which looks up the current
        /// window there.
        /// </summary>
        public WECPOFCommonTabBasedScreenLogic(IWECPOFWindowEnvironment winEnv, EcoSpace es, string viewModelName, Eco.ViewModel.WPF.ViewModelWPFUserControl viewModelUC, WECPOFTabBasedScreen WECPOFTabBasedScreen) {
            _subs = new EventSubscriber();
            _subs.Receive += new EventHandler(_subs_Receive);

            _winEnv = winEnv;
            _es = es;
            _viewModelName = viewModelName;
            this.viewModelUC = viewModelUC;
            _subsForConstraints = new EventSubscriber();
            _subsForConstraints.Receive += new EventHandler(_subsForConstraints_Receive);

            _WECPOFTabBasedScreen = WECPOFTabBasedScreen;

            // The handler for this event has an empty body.
            _WECPOFTabBasedScreen.UserControl.LayoutGrid.MouseLeftButtonDown += new MouseButtonEventHandler(_WECPOFTabBasedScreen_MouseLeftButtonDown);
            _WECPOFTabBasedScreen.UserControl.LayoutGrid.Background = new SolidColorBrush( Color.FromArgb(250, 255, 255, 255));

            viewModelUC.EcoSpaceType = es.GetType();
            viewModelUC.ViewModelName = viewModelName;
            viewModelUC.SetEcoSpace(es);

            _winEnv.AddWindow(_WECPOFTabBasedScreen);

            if (viewModelUC.ViewModel != null) {
                // The root starts as a typed null reference of the root class instead of plain
                // null; the header code checks AsObject for null, so such a root adds no suffix to
                // the title.
                viewModelUC.RootObject = EcoServiceHelper.GetVariableFactoryService(es).CreateTypedNullReference(viewModelUC.ViewModel.RootViewModelClass.IClass as IClass);

                // Remark: Avoid Lamba's, as it would be difficult to unhook from memoryLeak-point of view.
                viewModelUC.ViewModel.OnViewModelActionExecute += new EventHandler<OnViewModelActionExecuteEventArgs>(ViewModel_OnViewModelActionExecute);
                viewModelUC.ViewModel.OnViewModelActionPopulate += new EventHandler<OnViewModelActionPopulateEventArgs>(ViewModel_OnViewModelActionPopulate);
                viewModelUC.ViewModel.OnSelfVMSearch += new EventHandler<EventArgs>(ViewModel_OnSelfVMSearch);
            }
            viewModelUC.OnDoubleClickInGrids += new EventHandler<OnDoubleClickInGridsArgs>(viewModelUC_OnDoubleClickInGrids);

            if (_winEnv.MenuHandling != null && viewModelUC.ViewModel != null) {
                // Registers a fresh menu for the root class in the menu map, only when the
                // environment handles menus.
                _spawnedMenus.Add(new ContextMenu(), viewModelUC.ViewModel.RootViewModelClass);
            }

            if (viewModelUC.ViewModel != null) {
                viewModelUC.ViewModel.OnVariableChanged += new EventHandler<VariableChangedEventArgs>(ViewModel_OnVariableChanged);
                viewModelUC.KeyDown += new KeyEventHandler(viewModelUC_KeyDown);

                // One pass over every view model class: marks the screen as a seeker, collects
                // always-show classes, and hooks context menus and events on spawned grids and
                // comboboxes.
                foreach (ViewModelClass vc in viewModelUC.ViewModel.AllViewModelClasses.Values) {
                    if (vc.UsedForSeekerColumns) {
                        IsSeeker = true;
                        ITaggedValue itemByTag = vc.TaggedValues.GetItemByTag(EcoTaggedValues.ExecuteOnInitialShow.Tag);
                        // The tag check ignores case, so "True" or "TRUE" counts; any other text,
                        // or a missing tag, leaves HasExecuteOnInitialShow false.
                        if (itemByTag != null && itemByTag.Value != null && itemByTag.Value.ToLower() == "true")
                            HasExecuteOnInitialShow = true;
                    }
                    if (vc.AlwaysShowActions)
                        _viewModelClassesThatAlwaysShouldShowCommands.Add(vc);

                    // Remark: Here we hook into those columns that display detail columns in grids or comboboxes, as these column will add context menus for the connected detail.
                    if (vc.DisplayAsGrid) {
                        // Grid classes are looked up by the artifact key "grid" on the root
                        // column; a missing key or a non-Control artifact hooks nothing.
                        if (vc.RootColumn.SpawnedArtifacts.ContainsKey("grid")) {
                            Control c = vc.RootColumn.SpawnedArtifacts["grid"] as Control;
                            if (c != null) {
                                ContextMenu cm = c.ContextMenu;
                                c.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(c_ContextMenuOpening);
                                // ContextMenuOpening is hooked even when the control has no menu
                                // yet; the handler then returns early because only existing menus
                                // are put in the map.
                                if (cm != null)
                                    _spawnedMenus.Add(cm, vc);
                                c.GotFocus += new RoutedEventHandler(c_GotFocus);
                                // Only DataGrids get Enter-key navigation, selection tracking and
                                // auto-selection of added rows; other grid controls only take part
                                // in focus and menu handling.
                                if (c is DataGrid) {
                                    (c as DataGrid).SelectionChanged += new SelectionChangedEventHandler(WECPOFTabBasedScreen_SelectionChanged);
                                    (c as DataGrid).PreviewKeyDown += new KeyEventHandler(WECPOFCommonTabBasedScreenLogic_PreViewKeyDownInGrid);
                                    HookItemsSourceChanges(c as DataGrid);
                                }
                            }
                        }
                    } else {
                        // Non-grid classes: only combobox columns whose pick list column has a
                        // detail association get a menu, and that menu is filled from the detail
                        // association class, not from vc.
                        foreach (ViewModelColumn vcol in vc.Columns) {
                            if (vcol.SpawnedArtifacts.ContainsKey("control") && vcol.SpawnedArtifacts["control"] is ComboBox) {
                                if (vcol.ColumnForPickList != null && vcol.ColumnForPickList.DetailAssociation != null) {
                                    Control c = vcol.SpawnedArtifacts["control"] as Control;
                                    if (c != null) {
                                        ContextMenu cm = c.ContextMenu;
                                        c.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(c_ContextMenuOpening);
                                        if (cm != null)
                                            _spawnedMenus.Add(cm, vcol.ColumnForPickList.DetailAssociation);
                                        if (c is ComboBox)
                                            (c as ComboBox).SelectionChanged += new SelectionChangedEventHandler(WECPOFTabBasedScreen_SelectionChanged);
                                    }
                                }
                            }
                        }
                        if (_winEnv.MenuHandling != null)
                            _winEnv.MenuHandling.ContextMenuPopulateBasedOnViewModelClass(vc, _WECPOFTabBasedScreen, null);
                    }
                }
            }
            // No control has focus yet, so the first refresh shows buttons only for the root and
            // always-show classes.
            _bestguessfocusedcontrol = null;
            // The first refresh runs directly instead of through the queue; it also subscribes to
            // the dirty list, which arms later refreshes.
            UpdateHeaderTextAndButtonsAndCheckDeletetionOfRoot_Async();
            if (IsSeeker)
                DoSpecialSeekerSubscriptionOnNewObjects();
            // _subsForConstraintsUpdated starts true, so this call queues the first constraint
            // check.
            _subsForConstraints_Receive(null, null);
        }

        private void ViewModel_OnSelfVMSearch(object sender, EventArgs e) {
            ExecuteSearch();
        }
        /// <summary>
        /// Queues at most one CheckConstraints per round: the flag is cleared and all constraint
        /// subscriptions are cancelled, so later changes cannot notify again until CheckConstraints
        /// re-subscribes and sets the flag back to true. Three changes in one burst therefore queue
        /// one check.
        /// </summary>
        private void _subsForConstraints_Receive(object sender, EventArgs e) {
            if (_subsForConstraintsUpdated) {
                _subsForConstraintsUpdated = false;
                _subsForConstraints.CancelAllSubscriptions();
                DisplayQueue.Add(new SomeThingToGetQueue(() => {
                    CheckConstraints();
                }));
            }
        }
        /// <summary>
        /// Only has an effect when the view model has a variable vSeekerResult holding an object
        /// list; otherwise _allLoaded stays null and no new objects are tracked.
        /// </summary>
        private void DoSpecialSeekerSubscriptionOnNewObjects() {
            _seekerresultlist = viewModelUC.ViewModel.GetOclVariableValueFromName("vSeekerResult") as IObjectList;
            if (_seekerresultlist != null) {
                _allLoaded = EcoServiceHelper.GetExtentService(_es).AllLoadedInstances(_seekerresultlist.UmlClass.Name);
                _allLoaded.ValueChanged += new EventHandler(_allLoaded_ValueChanged);
            }
        }
        /// <summary>
        /// The flag is set after the queue call, so of several changes before the pass runs only
        /// the first queues it.
        /// </summary>
        void _allLoaded_ValueChanged(object sender, EventArgs e) {
            if (!_invalidatedTheSearchForNewObjects)
                DisplayQueue.Add(new SomeThingToGetQueue(() => {
                    SearchForNewObjectsAndPossiblyAddThem();
                }));
            _invalidatedTheSearchForNewObjects = true;
        }
        /// <summary>
        /// Scans the loaded instances from the last handled index and appends each one that is new,
        /// not deleted, conforms to the result list's class and is not in the list yet. Example:
        /// count 5 and last index 0 scans 0 to 4 and stores 4; with count 7 the next pass scans 4
        /// to 6. Index 4 is looked at again, but the Contains test stops it from being added twice.
        /// </summary>
        private void SearchForNewObjectsAndPossiblyAddThem() {
            IStateService ss = EcoServiceHelper.GetStateService(_es);
            for (int i = _lastHandledAllLoaded; i < _allLoaded.Count; i++) {
                IObject newObject = _allLoaded[i];
                if (ss.IsNew(newObject) && !newObject.Deleted && newObject.UmlClass.ConformsTo(_seekerresultlist.UmlClass)) {
                    if (!_seekerresultlist.Contains(newObject))
                        _seekerresultlist.Add(newObject);
                }
            }
            _lastHandledAllLoaded = System.Math.Max(0, _allLoaded.Count - 1);
            // Cleared only at the end, so ValueChanged events raised while this pass adds objects
            // do not queue another pass.
            _invalidatedTheSearchForNewObjects = false;
        }
        /// <summary>
        /// Clears command bindings, unhooks the loaded-instances event and tears down every mapped
        /// menu's commands. Nulling _winEnv stops queued header refreshes, and _isTornDown makes
        /// the modal OK and Cancel handlers ignore late clicks.
        /// </summary>
        public void TearDown() {
            if (_WECPOFTabBasedScreen != null)
                _WECPOFTabBasedScreen.CommandBindings.Clear();
            if (_allLoaded != null) {
                _allLoaded.ValueChanged -= new EventHandler(_allLoaded_ValueChanged);
            }
            _winEnv = null;
            _WECPOFTabBasedScreen = null;
            foreach (ContextMenu cm in _spawnedMenus.Keys)
                TearDownMenu(cm.Items);
            _spawnedMenus.Clear();
            _RightCommandPanelCommandsDefs.Clear();

            _isTornDown = true;
        }
        /// <summary>
        /// Recursively tears down WecpofCommands on menu items and nested submenus, detaches them
        /// from the items, then empties the collection. A null collection is ignored.
        /// </summary>
        private void TearDownMenu(ItemCollection cm) {
            if (cm == null)
                return;
            foreach (object o in cm) {
                if (o is MenuItem) {
                    if ((o as MenuItem).Command is WecpofCommand) {
                        ((o as MenuItem).Command as WecpofCommand).TearDown();
                        (o as MenuItem).Command = null;
                    }
                    if ((o as MenuItem).HasItems) {
                        TearDownMenu((o as MenuItem).Items);
                    }
                }
            }
            cm.Clear();
        }
        /// <summary>
        /// Enter on a grid cell that is not in edit mode navigates from the current object of the
        /// grid's view model class, which is read from the grid's Tag. The key is marked handled
        /// only when navigation changed something, so otherwise the grid's own Enter handling still
        /// runs.
        /// </summary>
        void WECPOFCommonTabBasedScreenLogic_PreViewKeyDownInGrid(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return && sender is DataGrid && !e.Handled && e.OriginalSource is DataGridCell && !(e.OriginalSource as DataGridCell).IsEditing) {
                ViewModelClass gridViewModelClass = (sender as DataGrid).Tag as ViewModelClass;
                if (gridViewModelClass != null) {
                    bool gotoChanged = false;
                    viewModelUC.Navigate(viewModelUC.Current(gridViewModelClass), gridViewModelClass, ref gotoChanged);
                    e.Handled = gotoChanged;
                }
            }
        }
        void viewModelUC_KeyDown(object sender, KeyEventArgs e) {
            // In a seeker, Enter or F3 moves focus to the first seeker action button and then runs
            // the search; the event is marked handled so nothing else processes the key.
            if (!e.Handled && (e.Key == Key.Return || e.Key == Key.F3) && IsSeeker && viewModelUC.ViewModel != null) {
                ViewModelColumn column = viewModelUC.ViewModel.GetFirstSeekerAction();
                (column.SpawnedArtifacts["control"] as Button).Focus();
                ExecuteSearch();
                e.Handled = true;
            }
            if (!e.Handled && e.Key == Key.Escape) {
            }
        }
        void ViewModel_OnVariableChanged(object sender, VariableChangedEventArgs e) {
            // Remark: This should refresh the title bar since it might change..
            UpdateHeaderTextAndButtonsAndCheckDeletetionOfRoot();
        }
        /// <summary>
        /// Watches the grid's Items collection for additions. A grid can be hooked only once,
        /// because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private void HookItemsSourceChanges(DataGrid dataGrid) {
            IEnumerable itemsSource = dataGrid.Items;
            if (itemsSource is INotifyCollectionChanged) {
                _allGridsCatchNewObjects.Add(dataGrid, (itemsSource as INotifyCollectionChanged));
                (itemsSource as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(WECPOFCommonTabBasedScreenLogic_CollectionChanged);
            }
        }
        /// <summary>
        /// On an Add, finds the grid by reference equality of its collection with the sender. With
        /// full-row selection the first added item is selected; in any case the grid scrolls it
        /// into view.
        /// </summary>
        private void WECPOFCommonTabBasedScreenLogic_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add) {
                DataGrid dataGrid = null;
                foreach (KeyValuePair<DataGrid, INotifyCollectionChanged> kvp in _allGridsCatchNewObjects) {
                    if (kvp.Value == (sender as INotifyCollectionChanged)) {
                        dataGrid = kvp.Key;
                        break;
                    }
                }
                if (dataGrid != null) {
                    if (dataGrid.SelectionUnit == DataGridSelectionUnit.FullRow)
                        dataGrid.SelectedItem = e.NewItems[0];
                    dataGrid.ScrollIntoView(e.NewItems[0]);
                }
            }
        }
        void _WECPOFTabBasedScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        }
        void WECPOFTabBasedScreen_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // A grid counts as focused also when keyboard focus is on one of its cells rather than
            // on the grid itself.
            if (sender is Control && CompabilityExtensions.IsFocused(sender as Control))
                _bestguessfocusedcontrol = sender as Control;
            else if (sender is DataGrid && (sender as DataGrid).IsKeyboardFocusWithin)
                _bestguessfocusedcontrol = sender as Control;
        }
        /// <summary>
        /// The header is refreshed only the first time a grid takes focus while no control was
        /// recorded; later focus moves just update the record.
        /// </summary>
        void c_GotFocus(object sender, RoutedEventArgs e) {
            Control prevControl = _bestguessfocusedcontrol;
            if (sender is Control) {
                _bestguessfocusedcontrol = sender as Control;
                if (_bestguessfocusedcontrol is DataGrid && prevControl==null) {
                    _WECPOFTabBasedScreen.UpdateHeaderText();
                }
            }
        }
        /// <summary>
        /// Called by the dirty-list subscription set up in the queued refresh.
        /// </summary>
        void _subs_Receive(object sender, EventArgs e) {
            UpdateHeaderTextAndButtonsAndCheckDeletetionOfRoot();
        }
        /// <summary>
        /// Drops the request if one is already queued or after teardown. Cancelling the
        /// subscriptions stops dirty-list changes from notifying again until the queued pass
        /// subscribes anew.
        /// </summary>
        public void UpdateHeaderTextAndButtonsAndCheckDeletetionOfRoot() {
            if (_UpdateHeaderAlreadyPending)
                return;
            if (_winEnv == null)
                return;
            _UpdateHeaderAlreadyPending = true;
            _subs.CancelAllSubscriptions();
            DisplayQueue.Add(new SomeThingToGetQueue(() => {
                UpdateHeaderTextAndButtonsAndCheckDeletetionOfRoot_Async();
            }));
        }

        /// <summary>
        /// Stores the object to watch; passing null stops watching.
        /// </summary>
        internal void SuperwiseForDeleteAndCloseWindowIfDelete(IEcoObject viewmodelroot) {
            _rootobjectToSuperwise = null;
            if (viewmodelroot != null)
                _rootobjectToSuperwise = viewmodelroot.AsIObject();
        }

        /// <summary>
        /// Returns early if the EcoSpace is missing or inactive or after teardown;
        /// _UpdateHeaderAlreadyPending is cleared only once these checks pass.
        /// </summary>
        private void UpdateHeaderTextAndButtonsAndCheckDeletetionOfRoot_Async() {
            if (_reEntryGuard) {
                // If we everenter this soon there is a truly serious flaw somewhere...
                return;
            }
            try {
                _reEntryGuard = true;
                if (viewModelUC.EcoSpace == null)
                    return;
                if (!viewModelUC.EcoSpace.Active)
                    return;

                if (_winEnv == null)
                    return;
                
                _UpdateHeaderAlreadyPending = false;
                // The title is the view model name, replaced by the Presentation tag when it is
                // set and not empty. A suffix is added only when the root's default string
                // representation differs from its plain ToString; for example "Customer" with a
                // root shown as "Smith" gives "Customer : Smith", and "Customer : Smith DELETED"
                // once the root is deleted.
                string name = viewModelUC.ViewModelName;
                if (viewModelUC.ViewModel != null) {
                    ITaggedValue presTV = viewModelUC.ViewModel.TaggedValues.GetItemByTag(EcoTaggedValues.Presentation.Tag);
                    if (presTV != null && !string.IsNullOrEmpty(presTV.Value))
                        name = presTV.Value;
                }
                if (viewModelUC.RootObject != null &&
                    viewModelUC.RootObject.AsIObject().AsObject != null &&
                    viewModelUC.RootObject.AsIObject().DefaultStringRepresentation != viewModelUC.RootObject.AsIObject().AsObject.ToString()) {
                    name += " : " + viewModelUC.RootObject.AsIObject().DefaultStringRepresentation;
                    if (viewModelUC.RootObject.AsIObject().Deleted) {
                        name += " DELETED";
                    }
                }
                (_winEnv as WECPOFTabBased).WECPOFTabViewStackLogic.ScreenRequestHeaderUpdate(_WECPOFTabBasedScreen, name);

                // Rebuilds the side panels for the last known focused control; this returns early
                // unless this screen is the environment's current window.
                UpdateSideButtons(_bestguessfocusedcontrol);

                // Re-subscribes to the dirty list, so the next change calls _subs_Receive and
                // starts another refresh.
                EcoServiceHelper.GetDirtyListService(_WECPOFTabBasedScreen.GetEcoSpace()).Subscribe(_subs.AsISubscriber);
                // Makes WPF re-evaluate CanExecute on all commands, so the new buttons show the
                // right enabled state.
                CommandManager.InvalidateRequerySuggested();
                _WECPOFTabBasedScreen.KeyboardFocusFirstTime();
                // A watched root that is a null reference is skipped; a deleted one closes the
                // screen once, and clearing the field stops a second close.
                if (_rootobjectToSuperwise != null && _winEnv != null) {
                    if (!_rootobjectToSuperwise.IsNull() && _rootobjectToSuperwise.Deleted) {
                        (_winEnv as WECPOFTabBased).WECPOFTabViewStackLogic.Close(_WECPOFTabBasedScreen, false);
                        _rootobjectToSuperwise = null;
                    }
                }
            } finally {
                _reEntryGuard = false;
            }
        }

        /// <summary>
        /// The menu is rebuilt on each opening: old items are torn down, then filled for the mapped
        /// class and the target object found for it. A menu that is not in the map is left as it
        /// is.
        /// </summary>
        void c_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e) {
            // Fixate menu and viewmodelclass. The only problem here is that this will not work well with user specified dynamic menus...
            ContextMenu menu = (sender as Control).ContextMenu;
            if (menu == null || !_spawnedMenus.ContainsKey(menu))
                return;
            TearDownMenu(menu.Items);
            ViewModelClass viewModelClass = _spawnedMenus[menu];
            IEcoObject target = _winEnv.MenuHandling.GetTargetObjectForAction(viewModelClass);
            // Do actual population based on the found context.
            _winEnv.MenuHandling.ContextMenuPopulateBasedOnViewModelClass(viewModelClass, _WECPOFTabBasedScreen, menu, target);

            // Marking the event handled keeps WPF from showing an empty menu.
            if (menu.Items.Count == 0) {
                // Prevent from popping up
                e.Handled = true;
            }
        }

        /// <summary>
        /// With no current window both panels are emptied. Only the current screen fills them: save
        /// and back first, then modal OK and Cancel, then the context sections, and last this
        /// screen's constraint panel.
        /// </summary>
        private void UpdateSideButtons(Control control) {
            IWECPOFWin win = (_winEnv as WECPOFTabBased).CurrentWindow();

            StackPanel rightCommandPanel = (_winEnv as WECPOFTabBased).StackPanelForTopButtons;
            StackPanel rightButtonPanelHolder = (_winEnv as WECPOFTabBased).StackPanelForButtonsHolder;
            if (win == null) {
                ClearCommandButtons(rightCommandPanel.Children);
                ClearCommandButtons(rightButtonPanelHolder.Children);
                _RightCommandPanelCommandsDefs.Clear();
            }
            if (win != _WECPOFTabBasedScreen)
                return;

            ClearCommandButtons(rightCommandPanel.Children);
            ClearCommandButtons(rightButtonPanelHolder.Children);

            _RightCommandPanelCommandsDefs.Clear();
            // Bindings from the previous build are removed before the context buttons add theirs.
            rightButtonPanelHolder.CommandBindings.Clear();

            DoSaveAndBackButtons(rightCommandPanel);
            CheckAndDoModalityButtons(rightCommandPanel);
            DoContextButtons(control, rightButtonPanelHolder);

            (_winEnv as WECPOFTabBased).StackPanelForConstraints.Children.Clear();
            (_winEnv as WECPOFTabBased).StackPanelForConstraints.Children.Add(GetStackPanelWithRenderedConstraintsForWindow());
        }

        /// <summary>
        /// For each button: tears down its WecpofCommand, detaches any command, then empties the
        /// collection. Elements that are not buttons are removed without any teardown.
        /// </summary>
        public static void ClearCommandButtons(UIElementCollection uIElementCollection) {
            foreach (UIElement uie in uIElementCollection) {
                if (uie is Button) {
                    if ((uie as Button).Command is WecpofCommand)
                        ((uie as Button).Command as WecpofCommand).TearDown();
                    (uie as Button).Command = null;
                }
            }
            uIElementCollection.Clear();
        }

        /// <summary>
        /// Stops if the screen is gone or closing. Seeker screens and screens scheduled for
        /// teardown keep their old lists. For other screens the three lists are refilled and
        /// subscriptions are made on the constraints and the root handle, so a change that affects
        /// them notifies _subsForConstraints.
        /// </summary>
        private void CheckConstraints() {
            IWECPOFWin win = _WECPOFTabBasedScreen;
            if (win == null)
                return;
            // Remark 2013-02-12: When closing the window this might still run when the subscriptions respond. We should attempt to avoid that behavior in the future, but maybe we gain some performance that way...
            if (_WECPOFTabBasedScreen.IsClosing())
                return;

            win.GetEcoSpace().GetEcoService<IAsyncSupportService>().PerformTaskNowIfInAsyncThread(() => {
                if (win != null) {
                    if (win is WECPOFTabBasedScreen && win.GetEcoSpace() != null) {
                        if ((win as WECPOFTabBasedScreen).IsClosing())
                            return;
                        if ((win as WECPOFTabBasedScreen).IsScheduledForTearDown)
                            return;
                        if (!(win as WECPOFTabBasedScreen).IsSeeker() && (win as WECPOFTabBasedScreen).ViewModelUC.ViewModel != null) {
                            // We are not interested in the seeker windows.
                            _errors.Clear();
                            _warnings.Clear();
                            _info.Clear();
                            (win as WECPOFTabBasedScreen).ViewModelUC.ViewModel.UpdateErrorsFromConstraints(_errors, _warnings, _info, _subsForConstraints.AsISubscriber);
                            (win as WECPOFTabBasedScreen).ViewModelUC.ViewModel.RootHandle.SubscribeToElement(_subsForConstraints.AsISubscriber);
                        }
                    }
                }
                // Rendering and re-arming happen even when the lists were not refilled, so the
                // next constraint notification queues a new check.
                RenderConstraintsForWindow();
                _subsForConstraintsUpdated = true;
            });
        }
        /// <summary>
        /// Created on first use and then reused, so re-rendering updates the same panel wherever it
        /// is attached.
        /// </summary>
        public StackPanel GetStackPanelWithRenderedConstraintsForWindow() {
            if (_stackPanelForConstraints == null)
                _stackPanelForConstraints = new StackPanel();
            return _stackPanelForConstraints;
        }
        /// <summary>
        /// Rendering is dispatched to the main thread because it creates WPF elements; boxes appear
        /// in the order errors, warnings, information.
        /// </summary>
        private void RenderConstraintsForWindow() {
            _es.GetEcoService<IAsyncSupportService>().DispatchTaskToMainThread(() => {
                StackPanel rightCommandPanel = GetStackPanelWithRenderedConstraintsForWindow();
                rightCommandPanel.Children.Clear();
                DoOneErrorFeedBackList(ErrorLevel.Error, _errors, rightCommandPanel);
                DoOneErrorFeedBackList(ErrorLevel.Warning, _warnings, rightCommandPanel);
                DoOneErrorFeedBackList(ErrorLevel.Information, _info, rightCommandPanel);
            }, false);
        }
        /// <summary>
        /// Remark: kButtonSectionMargin is the area of wich empty space after buttons are created. Too important to have here.
        /// </summary>
        private int kButtonSectionMargin = 14;

        /// <summary>
        /// Adds nothing for an empty list. The border brush is bound to the inner panel's
        /// Background, so the resource key chosen for the level colours both; MaxHeight caps the
        /// box at 150 units.
        /// </summary>
        private void DoOneErrorFeedBackList(ErrorLevel errorLevel, List<string> errors, StackPanel rightCommandPanel) {
            if (errors.Count > 0) {
                Border border = new Border()
                {
                    Margin = new Thickness(2, 10, 2, 0),
                    CornerRadius = new CornerRadius(5.0),
                    BorderThickness = new Thickness(3.0),
                };
                StackPanel sp = new StackPanel() { MaxHeight = 150 };
                border.Child = sp;
                switch (errorLevel) {
                    case ErrorLevel.Error: sp.SetResourceReference(Control.BackgroundProperty, "WECPOFConstraintError"); break;
                    case ErrorLevel.Warning: sp.SetResourceReference(Control.BackgroundProperty, "WECPOFConstraintWarning"); break;
                    case ErrorLevel.Information: sp.SetResourceReference(Control.BackgroundProperty, "WECPOFConstraintInformation"); break;
                }
                border.SetBinding(Border.BorderBrushProperty, new Binding("Background") { Source = sp });

                rightCommandPanel.Children.Add(border);
                foreach (string s in errors) {
                    sp.Children.Add(new TextBlock()
                    {
                        Text = s,
                        TextWrapping = TextWrapping.Wrap,
                    });
                }
            }
        }

        /// <summary>
        /// Collects classes in the order root, always-show classes, then the class mapped to the
        /// focused control's menu, skipping repeats. Example: root R, always-show A and R, focused
        /// A gives R then A.
        /// </summary>
        private void DoContextButtons(Control control, StackPanel rightCommandPanel) {
            ContextMenu focusedMenu = null;
            ViewModelClass focusedViewModelClass = null;

            List<ViewModelClass> vcsToDoButtonsFor = new List<ViewModelClass>();
            if (viewModelUC.ViewModel == null)
                return;
            vcsToDoButtonsFor.Add(viewModelUC.ViewModel.RootViewModelClass);

            if (control != null) {
                focusedMenu = control.ContextMenu;
                if (focusedMenu != null)
                    _spawnedMenus.TryGetValue(focusedMenu, out focusedViewModelClass);
            }

            foreach (ViewModelClass vc in _viewModelClassesThatAlwaysShouldShowCommands) {
                if (vcsToDoButtonsFor.IndexOf(vc) == -1)
                    vcsToDoButtonsFor.Add(vc);
            }

            if (focusedViewModelClass != null && vcsToDoButtonsFor.IndexOf(focusedViewModelClass) == -1)
                vcsToDoButtonsFor.Add(focusedViewModelClass);

            foreach (ViewModelClass vc in vcsToDoButtonsFor) {
                DoButtonsForOneViewModelClass(vc, rightCommandPanel);
            }
        }

        /// <summary>
        /// Fills a temporary menu for the class and its target object, then turns its items into
        /// buttons; a section with spacer and header is added only if there are items.
        /// </summary>
        private void DoButtonsForOneViewModelClass(ViewModelClass vc, StackPanel rightCommandPanel) {
            IEcoObject target = _winEnv.MenuHandling.GetTargetObjectForAction(vc);
            ContextMenu cm = new ContextMenu();
            _winEnv.MenuHandling.ContextMenuPopulateBasedOnViewModelClass(vc, rightCommandPanel, cm, target);

            if (cm.Items.Count > 0) {
                rightCommandPanel.Children.Add(new StackPanel() { Height = kButtonSectionMargin });
                ConsiderHeaderForButtonSection(rightCommandPanel, vc);
                CreateButtonsFromMenu(rightCommandPanel, cm.Items, 0);
            }
        }
        private void ConsiderHeaderForButtonSection(StackPanel rightCommandPanel, ViewModelClass vc) {
            if (vc.TaggedValues == null)
                return;
            // The header shows only when the tag has a non-empty value.
            ITaggedValue tv = vc.TaggedValues.GetItemByTag("Eco.Presentation");
            if (tv != null && !string.IsNullOrEmpty(tv.Value)) {
                var ht = new TextBlock() { Text = tv.Value };
                ht.SetResourceReference(FrameworkElement.StyleProperty, "WECPOFSideButtonHeader");
                rightCommandPanel.Children.Add(ht);
            }
        }
        /// <summary>
        /// True when no OK button has been built, for instance on a screen that is not modal.
        /// </summary>
        public bool IsOkEnabled {
            get {
                if (_theOkButton != null)
                    return _theOkButton.IsEnabled;
                return true;
            }
        }
        /// <summary>
        /// Builds OK and Cancel only in the modal state. If the screen has an OK-enable expression,
        /// it is given to the view model and the OK button's IsEnabled is bound one way to the
        /// column named by NameOfModalOkEnableColumn on the root handle.
        /// </summary>
        private void CheckAndDoModalityButtons(StackPanel rightCommandPanel) {
            if (_WECPOFTabBasedScreen.IsModalState) {
                _theOkButton = new Button() { Content = "OK" };
                _theOkButton.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                rightCommandPanel.Children.Add(_theOkButton);
                _theOkButton.Click += new RoutedEventHandler(b_ModalOkClick);
                AutomationProperties.SetAutomationId(_theOkButton, "Ok");
                AutomationProperties.SetName(_theOkButton, "Ok");
                StyleCommandButton(_theOkButton);
                _theOkButton.SetResourceReference(Control.BackgroundProperty, "WECPOFCommandButtonOkBackground");

                if (!string.IsNullOrEmpty(_WECPOFTabBasedScreen.ExpressionForModelOkEnable)) {
                    ViewModel vm = _WECPOFTabBasedScreen.ViewModelUC.ViewModel;
                    vm.ViewModelModalOkEnableExpression = _WECPOFTabBasedScreen.ExpressionForModelOkEnable;
                    _theOkButton.SetBinding(Button.IsEnabledProperty, new Binding(vm.NameOfModalOkEnableColumn) { Source = new EcoObjectDataProvider(vm.RootHandle), Mode = BindingMode.OneWay });
                }

                Button bc = new Button() { Content = "Cancel" };
                bc.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                rightCommandPanel.Children.Add(bc);
                StyleCommandButton(bc);
                bc.SetResourceReference(Control.BackgroundProperty, "WECPOFCommandButtonWarningBackground");
                AutomationProperties.SetAutomationId(bc, "ModalCancel");
                AutomationProperties.SetName(bc, "ModalCancel");
                bc.Click += new RoutedEventHandler(b_ModalCancelClick);
            }
        }
        /// <summary>
        /// Clicks after TearDown are ignored, and Cancel acts only while the screen is modal.
        /// </summary>
        private void b_ModalCancelClick(object sender, RoutedEventArgs e) {
            // Pressing buttons in quick sequence and/or the window not being active can lead to this
            if (_isTornDown)
                return;

            if (_WECPOFTabBasedScreen.IsModalState)
                _WECPOFTabBasedScreen.DoModalCancel();
        }
        private void b_ModalOkClick(object sender, RoutedEventArgs e) {
            // Pressing buttons in quick sequence and/or the window not being active can lead to this
            if (_isTornDown)
                return;

            if (_WECPOFTabBasedScreen.IsModalState)
                _WECPOFTabBasedScreen.DoModalOk();
        }
        /// <summary>
        /// The screen's dirty list is looked up by its Identity. When it is empty, Save is disabled
        /// and both buttons use the normal colour; when it holds objects, both are highlighted and
        /// a Cancel button is added. In the modal state all three are collapsed and Back and Cancel
        /// are disabled.
        /// </summary>
        private void DoSaveAndBackButtons(StackPanel rightCommandPanel) {
            // UpdateSideButtons calls this only after checking that the current window is this
            // screen.
            WECPOFTabBasedScreen win = (_winEnv as WECPOFTabBased).CurrentWindow() as WECPOFTabBasedScreen;

            IObjectList currentlyDirty = EcoServiceHelper.GetDirtyListForContextService(win.GetEcoSpace()).GetContextDirtyList(win.Identity);
            bool enableSave = true;
            string backLabel = WECPOFWindowEnvironment.Text_Back_Button;
            string colorKey = "WECPOFCommandButtonHiLiteBackground";
            if (currentlyDirty.Count == 0) {
                enableSave = false;
                colorKey = "WECPOFCommandButtonNormalBackground";
            }

            Button b = new Button() { Content = WECPOFWindowEnvironment.Text_Save_Button };
            rightCommandPanel.Children.Add(b);

            b.Click += new RoutedEventHandler(b_Save_Click);
            StyleCommandButton(b);
            b.SetResourceReference(Control.BackgroundProperty, colorKey);
            b.IsEnabled = enableSave;
            AutomationProperties.SetAutomationId(b, "Save");
            AutomationProperties.SetName(b, "Save");

            Button b2 = new Button() { Content = backLabel };
            rightCommandPanel.Children.Add(b2);
            b2.Click += new RoutedEventHandler(b_Back_Click);
            StyleCommandButton(b2);
            b2.SetResourceReference(Control.BackgroundProperty, colorKey);
            b2.IsEnabled = !_WECPOFTabBasedScreen.IsModalState;
            AutomationProperties.SetAutomationId(b2, "Back");
            AutomationProperties.SetName(b2, "Back");

            if (_WECPOFTabBasedScreen.IsModalState) {
                b.Visibility = System.Windows.Visibility.Collapsed;
                b2.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (enableSave) {
                Button bc = new Button() { Content = WECPOFWindowEnvironment.Text_Cancel_Button };
                rightCommandPanel.Children.Add(bc);
                bc.Click += new RoutedEventHandler(bcancel_Click);
                StyleCommandButton(bc);
                bc.SetResourceReference(Control.BackgroundProperty, "WECPOFCommandButtonWarningBackground");
                bc.IsEnabled = !_WECPOFTabBasedScreen.IsModalState;
                AutomationProperties.SetAutomationId(bc, "Cancel");
                AutomationProperties.SetName(bc, "Cancel");
                if (_WECPOFTabBasedScreen.IsModalState)
                    bc.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The flag returned through undoChangesExecuted is not used here.
        /// </summary>
        private void bcancel_Click(object sender, RoutedEventArgs e) {
            bool undoChangesExecuted;
            CommonStuff.CheckThenCancel(_winEnv, _WECPOFTabBasedScreen, out undoChangesExecuted);
        }
        private void StyleCommandButton(Button b) {
            b.SetResourceReference(Control.StyleProperty, "WECPOFCommandButton");
        }
        /// <summary>
        /// Closes this screen through the tab view stack; nothing happens after teardown or without
        /// a stack.
        /// </summary>
        void b_Back_Click(object sender, RoutedEventArgs e) {
            if (_winEnv != null && (_winEnv as WECPOFTabBased).WECPOFTabViewStackLogic != null)
                (_winEnv as WECPOFTabBased).WECPOFTabViewStackLogic.Close(_WECPOFTabBasedScreen, false);
        }
        void b_Save_Click(object sender, RoutedEventArgs e) {
            if (_WECPOFTabBasedScreen != null)
                _WECPOFTabBasedScreen.SaveContext();
        }
        /// <summary>
        /// Walks the menu recursively. A separator becomes a spacer; a submenu's FrameworkElement
        /// header becomes a section heading and its children follow one level deeper; a leaf with a
        /// WecpofCommand becomes a button. Indentation is 10 units per level, so depth 2 gives a
        /// left margin of 20. A submenu whose header is not a FrameworkElement is skipped together
        /// with its children.
        /// </summary>
        private void CreateButtonsFromMenu(StackPanel panel, ItemCollection ic, int indentation) {
            foreach (object o in ic) {
                if (o is Separator) {
                    panel.Children.Add(new StackPanel() { Height = kButtonSectionMargin });
                } else if (o is MenuItem) {
                    MenuItem mi = o as MenuItem;
                    if (mi.Items.Count > 0) {
                        // Do a tab thing below, and rekurse.
                        if (mi.Header is FrameworkElement) {
                            FrameworkElement fe = mi.Header as FrameworkElement;
                            // The header element is replaced on the MenuItem so it leaves its old
                            // parent; WPF would not let it be added to the panel otherwise.
                            mi.Header = "Stolen by header, disconnect from old parent";
                            fe.Margin = new Thickness(indentation * 10, 0, 0, 0);

                            fe.SetResourceReference(FrameworkElement.StyleProperty, "WECPOFCommandButtonHeader");
                            if (fe is TextBlock) {
                                (fe as TextBlock).TextTrimming = TextTrimming.CharacterEllipsis;
                            }

                            panel.Children.Add(fe);
                            CreateButtonsFromMenu(panel, mi.Items, indentation + 1);
                        }
                    } else {
                        object content = mi.Header;
                        // The leaf's header is taken off the MenuItem for the same reason before
                        // it becomes the button's content.
                        mi.Header = null;
                        if (mi.Command is WecpofCommand) {
                            _RightCommandPanelCommandsDefs.Add((mi.Command as WecpofCommand).AbstractAction);
                            if (content is TextBlock) {
                                (content as TextBlock).TextTrimming = TextTrimming.CharacterEllipsis;
                            }
                            Button b = new Button() { Content = content, Command = mi.Command };
                            Grid g = new Grid();
                            g.Margin = new Thickness(indentation * 10, 0, 0, 0);
                            g.Children.Add(b);
                            UpdateHintText(b);
                            b.IsEnabledChanged += new DependencyPropertyChangedEventHandler(b_IsEnabledChanged);

                            (mi.Command as WecpofCommand).OnSuggestedVisibleChanged -= new EventHandler<EventArgs>(WECPOFCommonTabBasedScreenLogic_OnSuggestedVisibleChanged);
                            (mi.Command as WecpofCommand).OnSuggestedVisibleChanged += new EventHandler<EventArgs>(WECPOFCommonTabBasedScreenLogic_OnSuggestedVisibleChanged);
                            (mi.Command as WecpofCommand).BagageForVisible = b;

                            // The first call prefers the remembered visibility of the action to
                            // avoid flicker between rebuilds.
                            UpdateButtonVisibleBasedOnAbstractAction(mi.Command as WecpofCommand, b, true);

                            StyleCommandButton(b);
                            AbstractActionRuntime action = (mi.Command as WecpofCommand).AbstractAction;
                            AutomationProperties.SetAutomationId(b, action.Id);
                            AutomationProperties.SetName(b, action.Name);
                            panel.Children.Add(g);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies the command's new visibility through a queued call, using the live value rather
        /// than the remembered one.
        /// </summary>
        void WECPOFCommonTabBasedScreenLogic_OnSuggestedVisibleChanged(object sender, EventArgs e) {
            new DisplayQueueThis(() => {
                if ((sender as WecpofCommand).BagageForVisible is Button) {
                    UpdateButtonVisibleBasedOnAbstractAction(sender as WecpofCommand, (sender as WecpofCommand).BagageForVisible as Button, false);
                }
            });
        }
        /// <summary>
        /// Last visibility applied per action; it outlives rebuilds of the side panel.
        /// </summary>
        private Dictionary<AbstractActionRuntime, bool> _visibleStateMemoryToAvoidBlink = new Dictionary<AbstractActionRuntime, bool>();
        /// <summary>
        /// Remark: This might be a temporary hack. We need a way to deligate view updates to another layer. It would be ok to cache them, but not directly
        /// do updates but have some sort of commit-mechanism. The problem was that command updates could swap between several calls several times. To get around this
        /// we have to keep the _visibleStateMemoryToAvoidBlink dictionary, to avoid view's flashing all the time. When we had implemented a more proper way to deal with
        /// letting updates being coalesced to one, we could clear the caching code against this memory feature.
        /// </summary>
        private void UpdateButtonVisibleBasedOnAbstractAction(WecpofCommand command, Button b, bool checkForOldValue) {
            // With checkForOldValue set and a stored value, the stored value wins over
            // SuggestedVisible; either way the applied value is stored. Example: stored false,
            // suggested true, first build gives Collapsed; the later visibility event then shows
            // it.
            if (command.AbstractAction != null) {
                bool cv = command.SuggestedVisible;
                if (checkForOldValue && _visibleStateMemoryToAvoidBlink.ContainsKey(command.AbstractAction))
                    cv = _visibleStateMemoryToAvoidBlink[command.AbstractAction];

                if (cv)
                    b.Visibility = System.Windows.Visibility.Visible;
                else
                    b.Visibility = System.Windows.Visibility.Collapsed;

                if (_visibleStateMemoryToAvoidBlink.ContainsKey(command.AbstractAction))
                    _visibleStateMemoryToAvoidBlink[command.AbstractAction] = cv;
                else
                    _visibleStateMemoryToAvoidBlink.Add(command.AbstractAction, cv);
            }
        }
        /// <summary>
        /// The hint text depends on the enabled state, so it is recomputed on every change.
        /// </summary>
        void b_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
            UpdateHintText(sender);
        }
        /// <summary>
        /// Tooltips are allowed on disabled buttons so the hint can tell why a command is not
        /// available.
        /// </summary>
        private static void UpdateHintText(object sender) {
            ToolTipService.SetShowOnDisabled(sender as Button, true);
            if ((sender as Button).Command is WecpofCommand)
                ToolTipService.SetToolTip(sender as Button, ((sender as Button).Command as WecpofCommand).GetHintText((sender as Button).IsEnabled));
        }

        /// <summary>
        /// Result limit passed to SearchLogic; DoubleSearchLimit doubles it, 100 to 200 to 400.
        /// </summary>
        private int _maxSearchResultCount = 100;
        public void DoubleSearchLimit() { _maxSearchResultCount += _maxSearchResultCount; }
        /// <summary>
        /// Records the search in the work trail and runs it with the current limit; the batch index
        /// and previous seek values are kept between calls by reference. Focusing, highlighting and
        /// the limit check touch WPF and are dispatched to the main thread.
        /// </summary>
        public void ExecuteSearch() {
            _es.GetEcoService<IAsyncSupportService>().PerformTaskNowIfInAsyncThread(() => {
                System.Collections.Generic.List<Eco.ViewModel.Runtime.ViewModelClass> seekerVMCInEffect;
                _winEnv.WorkTrailInfo_Seek(viewModelUC.ViewModelName);
                SearchLogic.ExecuteSearch(_es, viewModelUC.ViewModel, ref _searchbatch, ref _oldseekvalues, out seekerVMCInEffect, _maxSearchResultCount);
                _es.GetEcoService<IAsyncSupportService>().DispatchTaskToMainThread(() => {
                    FocusFirstRowInSearchResultIfAvailable(viewModelUC.ViewModel);
                    DoHiliteOfUsedColumnIfAvailable(viewModelUC.ViewModel, _searchbatch, seekerVMCInEffect);
                    CheckIfSearchReachedLimit(viewModelUC.ViewModel);
                });
            });
        }
        public event EventHandler<NotifyAboutSearchLimitArgs> NotifyAboutSearchLimit;
        /// <summary>
        /// Raises NotifyAboutSearchLimit when the result count reaches the limit: with limit 100,
        /// 100 results notify and 99 do not.
        /// </summary>
        private void CheckIfSearchReachedLimit(ViewModel viewModel) {
            IElement result = viewModel.GetOclVariableValueFromName("vSeekerResult");
            if (result is IObjectList) {
                if ((result as IObjectList).Count >= _maxSearchResultCount) {
                    if (NotifyAboutSearchLimit != null) {
                        NotifyAboutSearchLimit(this, new NotifyAboutSearchLimitArgs() { ViewModel = viewModel, CurrentLimit = _maxSearchResultCount });
                    }
                }
            }
        }
        /// <summary>
        /// Selects the first row of each grid whose root expression mentions vSeekerResult, in
        /// full-row selection mode only. The binding list is ensured first so the grid's Items
        /// reflect the new result.
        /// </summary>
        private void FocusFirstRowInSearchResultIfAvailable(ViewModel viewModel) {
            foreach (ViewModelClass vc in viewModel.AllViewModelClasses.Values) {
                if (vc.DisplayAsGrid && vc.RootColumn.Expression.Contains("vSeekerResult")) {
                    if (vc.RootColumn.SpawnedArtifacts.ContainsKey("grid")) {
                        DataGrid dg = vc.RootColumn.SpawnedArtifacts["grid"] as DataGrid;
                        if ((dg.Tag as ViewModelClass).Handle != null)
                            (dg.Tag as ViewModelClass).Handle.EnsureBindingList();
                        if (dg != null && dg.Items.Count > 0) {
                            if (dg.SelectionUnit == DataGridSelectionUnit.FullRow)
                                dg.SelectedItem = dg.Items[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Batch index set by SearchLogic; it picks the seeker class whose highlight tag applies.
        /// </summary>
        int _searchbatch;

        /// <summary>
        /// Copy from Eco.ViewModel.WPF.ViewModelWPFUserControl.DoHiliteOfUsedColumnIfAvailable.
        /// </summary>
        private void DoHiliteOfUsedColumnIfAvailable(ViewModel viewModel, int searchbatch, List<ViewModelClass> seekerVMCInEffect) {
            // The HiliteGridColumn tag is read as "class.column" and must split into exactly two
            // parts, so a value with three parts does nothing. In the named class the matching
            // column header is highlighted and all other headers are reset; a plain header is
            // replaced by a bold text on yellow.
            if (seekerVMCInEffect.Count > searchbatch) {
                ITaggedValue tv = seekerVMCInEffect[searchbatch].TaggedValues.GetItemByTag(EcoTaggedValues.HiliteGridColumn.Tag);
                if (tv != null && tv.Value != null) {
                    string[] nameParts = tv.Value.Split('.');
                    if (nameParts.Length == 2) {
                        ViewModelClass vc;
                        if (viewModel.AllViewModelClasses.TryGetValue(nameParts[0], out vc)) {
                            foreach (ViewModelColumn vcol in vc.Columns) {
                                System.Windows.Controls.DataGridColumn control = null;
                                if (vcol.SpawnedArtifacts.ContainsKey("control"))
                                    control = vcol.SpawnedArtifacts["control"] as System.Windows.Controls.DataGridColumn;
                                if (control != null) {
                                    if (vcol.Name == nameParts[1]) {
                                        if (control.Header is GridThatHandlesHeaderWithFilterAndHilite)
                                            (control.Header as GridThatHandlesHeaderWithFilterAndHilite).TurnOnHilite(true);
                                        else
                                            control.Header = new TextBlock()
                                            {
                                                Text = vcol.PresentationString,
                                                FontWeight = FontWeights.ExtraBold,
                                                Background = new SolidColorBrush(Colors.Yellow)
                                            };
                                    } else {
                                        if (control.Header is GridThatHandlesHeaderWithFilterAndHilite)
                                            (control.Header as GridThatHandlesHeaderWithFilterAndHilite).TurnOnHilite(false);
                                        else
                                            control.Header = new TextBlock() { Text = vcol.PresentationString };
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In the modal state an editor double click confirms the dialog. Otherwise an editor or
        /// viewer double click on an element runs the first enabled action that opens a view model
        /// for that type. Other cases leave the event unhandled.
        /// </summary>
        void viewModelUC_OnDoubleClickInGrids(object sender, OnDoubleClickInGridsArgs e) {
            EcoTaggedValues.WECPOFDoubleClickActionEnum eacaction = EcoTaggedValues.WECPOFDoubleClickAction.GetValue(e.ViewModelClass.TaggedValues);
            if (_WECPOFTabBasedScreen.IsModalState && eacaction == EcoTaggedValues.WECPOFDoubleClickActionEnum.LOAD_EDITOR_FOR_CURRENT) {
                _WECPOFTabBasedScreen.DoModalOk();
                e.Handled = true;
            } else if (e.Element != null && e.ViewModelClass != null &&
                (eacaction == EcoTaggedValues.WECPOFDoubleClickActionEnum.LOAD_EDITOR_FOR_CURRENT || eacaction == EcoTaggedValues.WECPOFDoubleClickActionEnum.LOAD_VIEWER_FOR_CURRENT)) {
                _winEnv.MenuHandling.ExecuteFirstEnabledActionOnClassThatBringsUpViewModel(e.Element.UmlType, e.ViewModelClass, _winEnv.MenuHandling.GetTargetObjectForAction(e.ViewModelClass));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Seek values from the previous search, kept for SearchLogic.
        /// </summary>
        private List<object> _oldseekvalues;

        /// <summary>
        /// Keeps existing items and adds no auto form action when action menus are populated.
        /// </summary>
        void ViewModel_OnViewModelActionPopulate(object sender, OnViewModelActionPopulateEventArgs e) {
            e.ClearOldItems = false;
            e.AddAutoFormAction = false;
        }

        /// <summary>
        /// A column without an abstract action: seek actions run ExecuteSearch here instead of the
        /// standard implementation, while others are logged and left to it. With an abstract action
        /// the standard path is skipped, and the action runs only when enabled and the class can
        /// find its current object. TryAdd stops the same action from starting again while a run is
        /// marked active; the mark is removed by an async task.
        /// </summary>
        void ViewModel_OnViewModelActionExecute(object sender, OnViewModelActionExecuteEventArgs e) {
            AbstractActionRuntime aa = e.ViewModelColumn.GetAbstractAction();
            if (aa == null) {
                e.ContinueWithStandardImplementation = true;
                if (e.ViewModelColumn.IsSeekAction()) {
                    (_winEnv as WECPOFTabBased).StartBusyAninmation();
                    ExecuteSearch();
                    e.ContinueWithStandardImplementation = false;
                    (_winEnv as WECPOFTabBased).BusyAninmationConsiderStop();
                } else {
                    _winEnv.WorkTrailInfo_EalAction(e.ViewModelColumn.ViewModel.Name, e.ViewModelColumn.Expression);
                }
            } else {
                e.ContinueWithStandardImplementation = false;
                bool suggestVis;
                bool vmcactionenabled = _winEnv.MenuHandling.EnableAction(aa, e.ViewModelColumn.ViewModelClass, out suggestVis);
                if (vmcactionenabled) {
                    if (e.ViewModelColumn.ViewModelClass.FunctionToFindCurrent != null) {
                        if (_currentlyExecutingPeriodicActions.TryAdd(aa, true)) {
                            (_winEnv as WECPOFTabBased).StartBusyAninmation();
                            _winEnv.MenuHandling.ExecuteAction(e.ViewModelColumn.ViewModelClass.FunctionToFindCurrent(e.ViewModelColumn.ViewModelClass) as IEcoObject, aa, _es, e.ViewModelColumn.ViewModel, _winEnv);
                            EcoServiceHelper.GetAsyncSupportService(_es).PerformTaskAsync(() => {
                                _currentlyExecutingPeriodicActions.TryRemove(aa, out _);
                            });
                            (_winEnv as WECPOFTabBased).BusyAninmationConsiderStop();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Actions currently marked as running; concurrent because the mark is removed from an
        /// async task.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<AbstractActionRuntime, bool> _currentlyExecutingPeriodicActions = new System.Collections.Concurrent.ConcurrentDictionary<AbstractActionRuntime, bool>();
        /// <summary>
        /// Set by the constructor when any class is used for seeker columns.
        /// </summary>
        public bool IsSeeker {
            get;
            private set;
        }
        public bool HasExecuteOnInitialShow {
            get;
            private set;
        }
        /// <summary>
        /// Only errors are checked, not warnings or information. They are listed one per line in a
        /// Yes/No box; No returns false, and anything else or no errors returns true.
        /// </summary>
        public bool CheckIfSaveReallyIsOkDueToPotentialErrors() {
            if (_errors != null && _errors.Count > 0) {
                string errors = "";
                foreach (string s in _errors)
                    errors += s + "\r\n";
                if (MessageBox.Show("There are errors in the information. Do you really want to save anyway?\r\n\r\n " + errors, "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Wraps an Action so it can be put on DisplayQueue; the action runs when NotifyOnIdle is
        /// called.
        /// </summary>
        public class SomeThingToGetQueue : INotifyOnIdle {
            System.Action _task;
            public SomeThingToGetQueue(System.Action t) {
                _task = t;
            }
            public void NotifyOnIdle() {
                _task();
            }
        }
    }
}
