/*
 * Keeps a stack of screens for each tab of a WPF TabControl, with a cursor per tab, so a tab works
 * like back/forward history. Opening a screen either adds and selects a new tab or pushes onto the
 * selected tab's stack, tearing down any screens past the cursor. Closing goes through
 * UnstackPanelContent, which asks to save, can hand dirty objects to the next screen, moves the
 * cursor and removes the tab when its stack runs out. Every content change goes through
 * SwitchContent, which enters the shown screen's Eco dirty-list context. Tab headers carry a drag
 * point that drags or accepts a screen's root object as an ExternalIdRefList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Eco.ObjectRepresentation;
using Eco.Services;
using Eco.WPF;

namespace WECPOFLogic {
    /// <summary>
    /// Both dictionaries below are keyed by TabItem and must stay in step with _tabs;
    /// EnsureTabInStack creates the entries and RemoveTabAndCleanUp drops them.
    /// </summary>
    public class WECPOFTabViewStackLogic {
        private TabControl tabControl1;
        private ObservableCollection<TabItem> _tabs;
        private StackPanel _stackPanelForRightButtons;
        private StackPanel _stackPanelForTopButtons;
        /// <summary>
        /// When true, DoWhenOnAddWindow opens every new screen in a new tab.
        /// </summary>
        public bool BringUpNewTabOverride {
            get;
            set;
        }
        /// <summary>
        /// Raised by SwitchContent only when a tab's content actually changes; WECPOFWin is null
        /// when the tab is being emptied.
        /// </summary>
        public event EventHandler<OnContentSwitchEventArgs> OnContentSwitch;
        /// <summary>
        /// Static, so one handler serves every instance; GetDDExternalIdRefList calls it only when
        /// reading drag data throws, and the handler is expected to set output.
        /// </summary>
        public static EventHandler<TGlobalConvertWinformDataObjectArgs> GlobalConvertWinformDataObjectEvent;
        public class TGlobalConvertWinformDataObjectArgs : EventArgs {
            public object input;
            public object output;
        }
        public WECPOFTabViewStackLogic(TabControl tabControl1, Button ButtonBack, Button ButtonForward, ObservableCollection<TabItem> tabs, StackPanel stackPanelForRightButtons, StackPanel stackPanelForTopButtons) {
            this.tabControl1 = tabControl1;
            this._tabs = tabs;
            this._stackPanelForRightButtons = stackPanelForRightButtons;
            this._stackPanelForTopButtons = stackPanelForTopButtons;
            tabControl1.SelectionChanged += new SelectionChangedEventHandler(tabControl1_SelectionChanged);
            // Registering on the parent means focus changes anywhere under the parent reach
            // AnythingPreviewGotFocus, not only those inside the tab control.
            if (tabControl1.Parent is FrameworkElement)
                (tabControl1.Parent as FrameworkElement).AddHandler(UIElement.PreviewGotKeyboardFocusEvent, new RoutedEventHandler(AnythingPreviewGotFocus));
            else
                tabControl1.AddHandler(UIElement.PreviewGotKeyboardFocusEvent, new RoutedEventHandler(AnythingPreviewGotFocus));
        }
        /// <summary>
        /// Returned by CurrentWindow when no tab is selected or the selected tab has no screen at
        /// its cursor.
        /// </summary>
        public WECPOFTabBasedScreen InstalledDefaultBackgroundWin { get; set; }
        /// <summary>
        /// Chooses between a new tab and the current tab. Example: one tab open, Ctrl not held,
        /// current screen not modal and the override false, so the screen is pushed onto the
        /// selected tab's stack.
        /// </summary>
        internal void DoWhenOnAddWindow(IWECPOFWin wECPOFWin) {
            bool addNewTab = false;
            if (_tabs.Count == 0)
                addNewTab = true;
            else {
                // Holding either Ctrl key while a screen opens puts it in its own tab.
                addNewTab = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
            }
            // A current screen in modal state that is not itself going to be shown as modal forces
            // a new tab, so the new screen is not stacked on it.
            if (CurrentWindow() is WECPOFTabBasedScreen && (CurrentWindow() as WECPOFTabBasedScreen).IsModalState && !(CurrentWindow() as WECPOFTabBasedScreen).WillbeShownAsModal)
                addNewTab = true;
            if (!addNewTab && BringUpNewTabOverride)
                addNewTab = true;
            if (addNewTab) {
                // AddTab(false) only adds and selects the tab; the mount below gives it content.
                AddTab(false);
            }
            MountWinInActiveTabPossiblyStack(wECPOFWin);
        }
        /// <summary>
        /// Needs a valid SelectedIndex, so a tab must already be selected. Allowing drop and the
        /// DragOver handler let a drag over the tab bring it to the front.
        /// </summary>
        public void MountWinInActiveTabPossiblyStack(IWECPOFWin wECPOFWin) {
            StackPanelContent(this.tabControl1.Items[this.tabControl1.SelectedIndex] as TabItem, wECPOFWin);
            (this.tabControl1.Items[this.tabControl1.SelectedIndex] as TabItem).AllowDrop = true;
            (this.tabControl1.Items[this.tabControl1.SelectedIndex] as TabItem).DragOver += new DragEventHandler(WECPOFTabViewStackLogic_DragOver);
        }
        /// <summary>
        /// Adding the tab and then setting SelectedIndex runs tabControl1_SelectionChanged, which
        /// creates the stack entries with cursor -1 for the new tab.
        /// </summary>
        public void AddTab(bool isEmpty) {
            TabItem t = new TabItem();
            _tabs.Add(t);
            this.tabControl1.TabIndex = _tabs.Count - 1;
            this.tabControl1.SelectedIndex = _tabs.Count - 1;
            // An empty tab is still shown and raises OnContentSwitch with null so listeners see
            // it.
            if (isEmpty) {
                this.tabControl1.Visibility = Visibility.Visible;
                SwitchContent(_tabs[_tabs.Count - 1], null);
            }
        }
        /// <summary>
        /// Selects whichever tab is dragged over, so a drop target inside it becomes reachable.
        /// </summary>
        void WECPOFTabViewStackLogic_DragOver(object sender, DragEventArgs e) {
            if (sender is TabItem) {
                if (!(tabControl1.SelectedItem == sender)) {
                    tabControl1.SelectedItem = sender;
                }
            }
        }
        /// <summary>
        /// Closes the screen at the tab's cursor. cancel is true only when the save prompt was
        /// cancelled; the early returns for an empty stack or a screen already closing leave it
        /// false.
        /// </summary>
        private void UnstackPanelContent(TabItem tab, bool handOverDirtiesToNewWindow, out bool cancel) {
            _inUnstackPanelContent++;
            try {
                cancel = false;
                EnsureTabInStack(tab);
                // A tab with no screens is just removed.
                if (_screensPerTabStack[tab].Count == 0) {
                    RemoveTabAndCleanUp(tab);
                    SwitchContent(tab, null);
                    return;
                }
                IWECPOFWin closingScreen = _screensPerTabStack[tab][_screensPerTabCursor[tab]];
                // Screens marked by SetIsClosing below are skipped, so a nested close of the same
                // screen does nothing.
                if (closingScreen is WECPOFTabBasedScreen && (closingScreen as WECPOFTabBasedScreen).IsClosing())
                    return;
                if (closingScreen is WECPOFTabBasedScreen)
                    (closingScreen as WECPOFTabBasedScreen).WinEnv.WorkTrailInfo_Close((closingScreen as WECPOFTabBasedScreen).ViewModelUC.ViewModelName);
                IWECPOFWin nextScreen = null;
                if (_screensPerTabStack[tab].Count > 1) {
                    // The screen below the cursor is next; at the bottom the one above is used.
                    // Example: stack [A,B,C] with cursor 2 gives B; cursor 0 gives B at index 1.
                    nextScreen = _screensPerTabStack[tab][_screensPerTabCursor[tab] > 0 ? _screensPerTabCursor[tab] - 1 : 1];
                }
                // Dirty objects are moved before the save prompt; if the prompt is then cancelled,
                // they stay with nextScreen.
                if (nextScreen != null && handOverDirtiesToNewWindow) {
                    MoveDirtiesFromTo(closingScreen, nextScreen);
                }
                CommonStuff.CheckAskSave((closingScreen as WECPOFTabBasedScreen).WinEnv, closingScreen, out cancel);
                if (cancel)
                    return;
                (closingScreen as WECPOFTabBasedScreen).SetIsClosing();
                if (nextScreen != null) {
                    _screensPerTabStack[tab].Remove(closingScreen);
                    if (_screensPerTabCursor.ContainsKey(tab))
                        _screensPerTabCursor[tab] = Math.Max(0, _screensPerTabCursor[tab] - 1);
                    SwitchContent(tab, nextScreen);
                }
                else {
                    // Without a next screen the whole tab goes, and its content is cleared so
                    // OnContentSwitch reports null.
                    RemoveTabAndCleanUp(tab);
                    SwitchContent(tab, null);
                }
                // Torn down only after the tab has switched away from it.
                closingScreen.TearDown();
                UpdateStateOfBackForwardButtons();
                // After a tab is removed the selection may have moved to another tab, so the
                // current window is looked up again.
                var win = CurrentWindow();
                if (win is WECPOFTabBasedScreen) {
                    (win as WECPOFTabBasedScreen).UpdateHeaderText();
                    (win as WECPOFTabBasedScreen).RestoreKeyboardFocus();
                }
                else
                    if (nextScreen == null) {
                        // Command buttons are cleared only when the tab was removed and no tab
                        // screen is now current.
                        if (_stackPanelForRightButtons != null) {
                            WECPOFCommonTabBasedScreenLogic.ClearCommandButtons(_stackPanelForRightButtons.Children);
                        }
                        if (_stackPanelForTopButtons != null) {
                            WECPOFCommonTabBasedScreenLogic.ClearCommandButtons(_stackPanelForTopButtons.Children);
                        }
                    }
            }
            finally {
                // Decremented in finally so early returns and exceptions keep the nesting count
                // balanced.
                _inUnstackPanelContent--;
            }
        }
        /// <summary>
        /// Adds each dirty object of win's context to newLast's context list, then clears win's
        /// list; each side uses its own screen's eco space.
        /// </summary>
        private void MoveDirtiesFromTo(IWECPOFWin win, IWECPOFWin newLast) {
            IObjectList dirtyListForContextService = Eco.Services.EcoServiceHelper.GetDirtyListForContextService(win.GetEcoSpace()).GetContextDirtyList(win.Identity);
            IObjectList dirtyListForOtherWindow = Eco.Services.EcoServiceHelper.GetDirtyListForContextService(newLast.GetEcoSpace()).GetContextDirtyList(newLast.Identity);
            foreach (var dirty in dirtyListForContextService) {
                dirtyListForOtherWindow.Add(dirty);
            }
            dirtyListForContextService.Clear();
        }
        /// <summary>
        /// Removes the tab and both of its dictionary entries so a later EnsureTabInStack starts it
        /// fresh.
        /// </summary>
        private void RemoveTabAndCleanUp(TabItem tab) {
            _tabs.Remove(tab);
            if (_screensPerTabStack.ContainsKey(tab))
                _screensPerTabStack.Remove(tab);
            if (_screensPerTabCursor.ContainsKey(tab))
                _screensPerTabCursor.Remove(tab);
        }
        /// <summary>
        /// Does nothing when the tab already shows newcontent, so no event fires and no context is
        /// entered twice.
        /// </summary>
        private void SwitchContent(TabItem tab, IWECPOFWin newcontent) {
            if (tab.Content != newcontent) {
                // The screen handed over in
                // HandOverDirtyObjectsFromAndSwitchContextToOpeningViewOfModal is never made the
                // dirty-list context again.
                if (newcontent != null && newcontent != _avoidMovingBackToThisSinceItIsClosing) {
                    Eco.Services.EcoServiceHelper.GetDirtyListForContextService(newcontent.GetEcoSpace()).EnterContext(newcontent.Identity);
                }
                tab.Content = newcontent;
                if (OnContentSwitch != null)
                    OnContentSwitch(this,
                        new OnContentSwitchEventArgs() { TabItem = tab, WECPOFWin = newcontent });
            }
        }
        /// <summary>
        /// A new entry gets an empty list and cursor -1, which every range check treats as no
        /// current screen.
        /// </summary>
        private void EnsureTabInStack(TabItem tab) {
            if (!_screensPerTabStack.ContainsKey(tab))
                _screensPerTabStack.Add(tab, new List<IWECPOFWin>());
            if (!_screensPerTabCursor.ContainsKey(tab))
                _screensPerTabCursor.Add(tab, _screensPerTabStack[tab].Count - 1);
        }
        /// <summary>
        /// Pushes a screen at the cursor like browser history. Example: [A,B,C] with cursor 0 tears
        /// down C then B, pushes D to give [A,D] with cursor 1. For a new tab the cursor is -1,
        /// nothing is torn down and the cursor becomes 0.
        /// </summary>
        private void StackPanelContent(TabItem tab, IWECPOFWin wECPOFWin) {
            // Focus is remembered before switching so RestoreKeyboardFocus can bring it back when
            // this screen is shown again.
            if (CurrentWindow() is WECPOFTabBasedScreen)
                (CurrentWindow() as WECPOFTabBasedScreen).RememberKeyFocus();
            EnsureTabInStack(tab);
            int cursor = _screensPerTabCursor[tab];
            while (_screensPerTabStack[tab].Count - 1 > cursor) {
                IWECPOFWin forwardScreen = _screensPerTabStack[tab][_screensPerTabStack[tab].Count - 1];
                _screensPerTabStack[tab].Remove(forwardScreen);
                forwardScreen.TearDown();
            }
            _screensPerTabStack[tab].Add(wECPOFWin);
            SwitchContent(tab, wECPOFWin);
            _screensPerTabCursor[tab] = _screensPerTabStack[tab].Count - 1;
            UpdateStateOfBackForwardButtons();
        }
        private int _inUnstackPanelContent = 0;
        /// <summary>
        /// Screens of each tab, bottom first; the cursor below indexes into this list.
        /// </summary>
        Dictionary<TabItem, List<IWECPOFWin>> _screensPerTabStack = new Dictionary<TabItem, List<IWECPOFWin>>();
        Dictionary<TabItem, int> _screensPerTabCursor = new Dictionary<TabItem, int>();
        /// <summary>
        /// Only makes sure the selected tab has stack entries; button state itself comes from
        /// NavigateGetSuggestedButtonState.
        /// </summary>
        private void UpdateStateOfBackForwardButtons() {
            TabItem selectedTab = (this.tabControl1.SelectedItem as TabItem);
            if (selectedTab != null) {
                EnsureTabInStack(selectedTab);
            }
        }
        internal void ScreenRequestHeaderUpdate(WECPOFTabBasedScreen screen, string header) {
            // Only tabs whose current content is screen get the header; screens lower in a stack
            // are not matched.
            foreach (var tab in _tabs) {
                if (tab.Content == screen) {
                    tab.Header = CreateHeader(tab, screen, header);
                }
            }
        }
        /// <summary>
        /// Builds a horizontal panel: styled text, an 8x8 drag point when the screen has a root
        /// object, and a close button. WinEnv then gets the panel through NotifyHeaderUpdate.
        /// </summary>
        private FrameworkElement CreateHeader(TabItem tab, WECPOFTabBasedScreen screen, string header) {
            StackPanel stackpanel = new StackPanel();
            stackpanel.Orientation = Orientation.Horizontal;
            TextBlock headerText = new TextBlock() { Text = header };
            headerText.SetResourceReference(FrameworkElement.StyleProperty, "WECPOFWINHeaderStyle");
            stackpanel.Children.Add(headerText);
            Grid grid;
            if (screen != null) {
                if (screen.ViewModelUC != null) {
                    if (screen.ViewModelUC.RootObject != null && !screen.ViewModelUC.RootObject.IsNull()) {
                        grid = new Grid();
                        grid.Width = 8;
                        grid.Height = 8;
                        // Corner radius 4 on an 8x8 grid draws a round dot.
                        grid.Children.Add(new Rectangle() { RadiusX = 4, RadiusY = 4, Fill = new SolidColorBrush(Colors.LightGreen) });
                        stackpanel.Children.Add(grid);
                        grid.MouseMove += new MouseEventHandler(dragPoint_MouseMove);
                        grid.AllowDrop = true;
                        grid.DragOver += new DragEventHandler(dragPoint_DragOver);
                        grid.Drop += new DragEventHandler(dragPoint_Drop);
                        // The drag handlers read the screen back from Tag.
                        grid.Tag = screen;
                    }
                }
            }
            stackpanel.Children.Add(new CloseButton(this, screen));
            if (screen != null && screen.WinEnv != null)
                screen.WinEnv.NotifyHeaderUpdate(screen, stackpanel);
            return stackpanel;
        }
        /// <summary>
        /// Only the first reference in the dropped list is used; it becomes the root object only if
        /// its class conforms to the view model's root class, otherwise the drop stays unhandled.
        /// </summary>
        private void dragPoint_Drop(object sender, DragEventArgs e) {
            var data = GetDDExternalIdRefList(e);
            if (data != null && data.Count > 0) {
                var screen = (sender as FrameworkElement).Tag as WECPOFTabBasedScreen;
                if (screen != null && screen.ViewModelUC != null && screen.ViewModelUC.RootObject != null) {
                    var dragpoint = data[0].AsObject(screen.ViewModelUC.EcoSpace);
                    if (dragpoint != null) {
						if (dragpoint.AsIObject().UmlClass.ConformsTo(screen.ViewModelUC.ViewModel.RootViewModelClass.IClass)) {
	                        screen.ViewModelUC.RootObject = dragpoint;
		                    e.Handled = true;
						}
                    }
                }
            }
        }
		/// <summary>
		/// Returns null when neither direct reading nor the global conversion event gives an
		/// ExternalIdRefList.
		/// </summary>
		internal ExternalIdRefList GetDDExternalIdRefList(DragEventArgs e) {
			ExternalIdRefList data = null;
			try {
				data = e.Data.GetData(typeof (ExternalIdRefList)) as ExternalIdRefList;
			} catch {
				if (e.Data != null) {
					if (GlobalConvertWinformDataObjectEvent != null) {
						var convertArgs = new TGlobalConvertWinformDataObjectArgs();
						convertArgs.input = e.Data;
						GlobalConvertWinformDataObjectEvent(this, convertArgs);
						data = convertArgs.output as ExternalIdRefList;
					}
				}
			}
			
			return data;
		}
        /// <summary>
        /// Offers Link for every drag without checking its data; dragPoint_Drop decides whether to
        /// use it.
        /// </summary>
        private void dragPoint_DragOver(object sender, DragEventArgs e) {
            e.Effects = DragDropEffects.Link;
        }
        /// <summary>
        /// Starts a link drag of the screen's root object while the left button is held over the
        /// drag point; WPF's DoDragDrop returns only when the drag ends.
        /// </summary>
        private void dragPoint_MouseMove(object sender, MouseEventArgs e) {
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed) {
                if ((sender as FrameworkElement).Tag is WECPOFTabBasedScreen && ((sender as FrameworkElement).Tag as WECPOFTabBasedScreen).ViewModelUC != null && ((sender as FrameworkElement).Tag as WECPOFTabBasedScreen).ViewModelUC.RootObject != null) {
                    ExternalIdRefList dragData = new ExternalIdRefList(((sender as FrameworkElement).Tag as WECPOFTabBasedScreen).ViewModelUC.RootObject);
                    DragDrop.DoDragDrop(sender as DependencyObject, dragData, DragDropEffects.Link);
                }
            }
        }
        /// <summary>
        /// Set when a modal screen's dirties are handed to the screen that opened it; SwitchContent
        /// and AnythingPreviewGotFocus then never enter this screen's context.
        /// </summary>
        WECPOFTabBasedScreen _avoidMovingBackToThisSinceItIsClosing = null;
        /// <summary>
        /// tabitem is null when screen is not the current content of any tab. The opening screen is
        /// the second from the top of the stack, whatever the cursor is, and the cursor is not
        /// moved. Example: [A,M] shows A while the cursor stays at M.
        /// </summary>
        public void HandOverDirtyObjectsFromAndSwitchContextToOpeningViewOfModal(WECPOFTabBasedScreen screen, out TabItem tabitem) {
            TabItem tabFor = GetTabForView(screen);
            tabitem = tabFor;
            if (tabFor != null)
            {
                IWECPOFWin openingScreen = null;
                if (_screensPerTabStack[tabFor].Count > 1) {
                    openingScreen = _screensPerTabStack[tabFor][_screensPerTabStack[tabFor].Count - 2];
                    if (openingScreen != null) {
                        MoveDirtiesFromTo(screen, openingScreen);
                        SwitchContent(tabFor, openingScreen);
                        _avoidMovingBackToThisSinceItIsClosing = screen;
                    }
                }
            }
        }
        /// <summary>
        /// Matches only a tab currently showing screen.
        /// </summary>
        public TabItem GetTabForView(WECPOFTabBasedScreen screen) {
            foreach (var tab in _tabs) {
                if (tab.Content == screen) {
                    return tab;
                }
            }
            return null;
        }
        /// <summary>
        /// Closes without handing dirty objects to the next screen.
        /// </summary>
        public void Close(WECPOFTabBasedScreen screen) {
            Close(screen, false);
        }
        public void Close(WECPOFTabBasedScreen screen, bool handOverDirtiesToNewWindow) {
            bool cancel;
            Close(screen, handOverDirtiesToNewWindow, out cancel);
        }
        /// <summary>
        /// cancel stays false when no tab shows screen.
        /// </summary>
        public void Close(WECPOFTabBasedScreen screen, bool handOverDirtiesToNewWindow, out bool cancel) {
            cancel = false;
            TabItem tabFor = GetTabForView(screen);
            if (tabFor != null)
                UnstackPanelContent(tabFor, handOverDirtiesToNewWindow, out cancel);
        }
        /// <summary>
        /// Unstacks screen after screen until the tab has no content, and stops at the first
        /// cancelled save prompt.
        /// </summary>
        public void CloseTab(WECPOFTabBasedScreen screen) {
            foreach (var tabitem in _tabs) {
                if (tabitem.Content == screen) {
                    bool cancel;
                    while (tabitem.Content != null) {
                        UnstackPanelContent(tabitem, false, out cancel);
                        if (cancel) return;
                    }
                    // The loop may remove the tab from _tabs, so enumeration must stop here.
                    break;
                }
            }
        }
        private void ButtonBack_Click(object sender, RoutedEventArgs e) {
            NavigateBackUserAction(false);
        }
        /// <summary>
        /// Moves the cursor down one screen. At cursor 0, with closetabIfLast, the whole tab closes
        /// instead; an empty stack at cursor -1 does nothing.
        /// </summary>
        public void NavigateBackUserAction(bool closetabIfLast) {
            var SelectedTab = tabControl1.SelectedItem as TabItem;
            if (SelectedTab != null && _screensPerTabCursor.ContainsKey(SelectedTab)) {
                int currentCursorPos = _screensPerTabCursor[SelectedTab];
                int newcursorpos = currentCursorPos - 1;
                // Example: cursor 2 gives 1 and shows that screen; cursor 0 gives -1 and fails
                // this check.
                if (newcursorpos >= 0 && newcursorpos < _screensPerTabStack[SelectedTab].Count()) {
                    SwitchContent(SelectedTab, _screensPerTabStack[SelectedTab][newcursorpos]);
                    _screensPerTabCursor[SelectedTab] = newcursorpos;
                    (_screensPerTabStack[SelectedTab][newcursorpos] as WECPOFTabBasedScreen).UpdateHeaderText();
                }
                else if (closetabIfLast && currentCursorPos == 0) {
                    CloseTab(_screensPerTabStack[SelectedTab][0] as WECPOFTabBasedScreen);
                }
            }
            UpdateStateOfBackForwardButtons();
        }
        /// <summary>
        /// Besides returning the screen, it creates missing entries and makes the tab show the
        /// screen at its cursor, so calling it can switch content and enter a dirty-list context.
        /// </summary>
        public IWECPOFWin CurrentWindow() {
            var SelectedTab = tabControl1.SelectedItem as TabItem;
            if (SelectedTab != null) {
                EnsureTabInStack(SelectedTab);
                int currentCursorPos = _screensPerTabCursor[SelectedTab];
                if (currentCursorPos >= 0 && currentCursorPos < _screensPerTabStack[SelectedTab].Count()) {
                    SwitchContent(SelectedTab, _screensPerTabStack[SelectedTab][currentCursorPos]);
                    _screensPerTabCursor[SelectedTab] = currentCursorPos;
                    // The cast gives null for a window that is not a WECPOFTabBasedScreen, rather
                    // than the default background window.
                    return _screensPerTabStack[SelectedTab][currentCursorPos] as WECPOFTabBasedScreen;
                }
            }
            return InstalledDefaultBackgroundWin;
        }
        private void ButtonForward_Click(object sender, RoutedEventArgs e) {
            NavigateForwardUserAction();
        }
        /// <summary>
        /// Gives -1 and 0 with no selected tab; otherwise the selected tab must already have
        /// entries. A caller can enable Back when position &gt; 0 and Forward when position &lt;
        /// depth - 1.
        /// </summary>
        public void NavigateGetSuggestedButtonState(out int currentposition, out int currentstackdepth) {
            var SelectedTab = tabControl1.SelectedItem as TabItem;
            currentposition = SelectedTab == null ? -1 : _screensPerTabCursor[SelectedTab];
            currentstackdepth = SelectedTab == null ? 0 : _screensPerTabStack[SelectedTab].Count();
        }
        /// <summary>
        /// Moves the cursor up one screen; at the top of the stack it only refreshes entries.
        /// </summary>
        public void NavigateForwardUserAction() {
            var SelectedTab = tabControl1.SelectedItem as TabItem;
            if (SelectedTab == null)
                return;
            int currentCursorPos = _screensPerTabCursor[SelectedTab];
            int newcursorpos = currentCursorPos + 1;
            if (newcursorpos >= 0 && newcursorpos < _screensPerTabStack[SelectedTab].Count()) {
                SwitchContent(SelectedTab, _screensPerTabStack[SelectedTab][newcursorpos]);
                _screensPerTabCursor[SelectedTab] = newcursorpos;
                (_screensPerTabStack[SelectedTab][newcursorpos] as WECPOFTabBasedScreen).UpdateHeaderText();
            }
            UpdateStateOfBackForwardButtons();
        }
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Must run first: it creates the dictionary entries that the indexer below reads for a
            // newly added tab.
            UpdateStateOfBackForwardButtons();
            var SelectedTab = tabControl1.SelectedItem as TabItem;
            if (SelectedTab != null) {
                var cursor = _screensPerTabCursor[SelectedTab];
                if (cursor >= 0 && cursor < _screensPerTabStack[SelectedTab].Count)
                    SwitchContent(SelectedTab, _screensPerTabStack[SelectedTab][cursor]);
            }
            if (CurrentWindow() is WECPOFTabBasedScreen)
                (CurrentWindow() as WECPOFTabBasedScreen).UpdateHeaderText();
        }
        /// <summary>
        /// Header text is refreshed only when focus lands on a different element than last time.
        /// </summary>
        object _lastseenGotFocus;
        /// <summary>
        /// Every focus change re-enters the current screen's dirty-list context, so edits are
        /// recorded against the visible screen.
        /// </summary>
        private void AnythingPreviewGotFocus(object sender, RoutedEventArgs e) {
            if (CurrentWindow() == _avoidMovingBackToThisSinceItIsClosing)
                return;
            if (CurrentWindow() is WECPOFTabBasedScreen)
                EcoServiceHelper.GetDirtyListForContextService(CurrentWindow().GetEcoSpace()).EnterContext(CurrentWindow().Identity);
            if (e.OriginalSource != _lastseenGotFocus) {
                _lastseenGotFocus = e.OriginalSource;
                if (CurrentWindow() is WECPOFTabBasedScreen)
                    (CurrentWindow() as WECPOFTabBasedScreen).UpdateHeaderText();
            }
        }
    }
    /// <summary>
    /// Sits in a tab header and closes the whole stack of the tab showing its screen, not just that
    /// screen.
    /// </summary>
    public class CloseButton : Button {
        private WECPOFTabViewStackLogic _logic;
        private WECPOFTabBasedScreen _screen;
        public CloseButton(WECPOFTabViewStackLogic logic, WECPOFTabBasedScreen screen) {
            _logic = logic;
            _screen = screen;
            this.Click += new RoutedEventHandler(CloseButton_Click);
            this.Width = 12;
            this.Height = 10;
            this.SetResourceReference(BackgroundProperty, "close_button");
            // Not focusable, so clicking it does not take keyboard focus from the screen.
            this.Focusable = false;
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            _logic.CloseTab(_screen);
        }
    }
}
