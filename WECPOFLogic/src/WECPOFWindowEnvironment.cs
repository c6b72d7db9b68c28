/*
 * Hosts view-model windows on a WPF canvas and tracks which windows are open, which are modal and
 * which are bound to a root object. GetNewWindow builds a window, offsets its position from the
 * previous one and attaches mouse handlers. These handlers let the user drag a window by its top
 * strip or resize it from its bottom-right corner. EnterModalState pushes a window onto a modal
 * stack, and DisableAllButModal then leaves only the top one enabled. WindowIsClosing runs a save
 * check, then undoes each registration and tears the window down last.
 */
namespace WECPOFLogic {
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Input;
	using System.Windows.Documents;
	using Eco.Actions.Runtime;
	using Eco.ObjectRepresentation;
	using System.Collections.ObjectModel;

	public class WECPOFWindowEnvironment : Canvas, IWECPOFWindowEnvironment, IWECPOFWinFactory {
		/// <summary>
		/// This holds every window added through AddWindow, and DisableAllButModal enables or
		/// disables exactly these.
		/// </summary>
		private List<IWECPOFWin> _windows = new List<IWECPOFWin>();
		/// <summary>
		/// Used as a stack: the last element is the active modal window.
		/// </summary>
		private List<IWECPOFWin> _modalwindowsstack = new List<IWECPOFWin>();
		private WECPOFSkinHandling _WECPOFSkinHandling;

		public WECPOFWindowEnvironment() {
			// A resource reference rather than a fixed brush, so the background follows whichever
			// dictionary supplies that key.
			SetResourceReference(Panel.BackgroundProperty, "WECPOFWindowEnvironmentBackgroundBrush");
			_WECPOFSkinHandling = new WECPOFSkinHandling(this);
			_DragDropObjectsList = new ObservableCollection<IObject>();
		}

		public IWECPOFWin CurrentWindow() {
			return null;
		}

		public void ApplyAllBindings() {
			// Moving focus to the canvas and back makes the focused control lose focus. That
			// pushes bindings that update on lost focus (the WPF default for TextBox.Text) into
			// their sources.
			IInputElement focusedelement = FocusManager.GetFocusedElement(this);
			this.Focus();
			if (focusedelement != null) focusedelement.Focus();
		}

		public void BuildSkinsMenu(MenuItem ChangeSkinMenu) {
			_WECPOFSkinHandling.BuildSkinsMenu(ChangeSkinMenu);
		}

		public ResourceDictionary CurrentStyleDict {
			get { return _WECPOFSkinHandling.CurrentStyleDict; }
		}

		public WECPOFSkinHandling WECPOFSkinHandling {
			get { return _WECPOFSkinHandling; }
		}

		/// <summary>
		/// This drag state is set on mouse down, read on every move and cleared on mouse up; the
		/// size fields hold the window's size at mouse down.
		/// </summary>
		WECPOFWin _currentlyMovedWin;
		Point _mouseDownPos;
		double _currentlyMovedWinWidth;
		double _currentlyMovedWinHeight;
		bool _resize;
		ObservableCollection<IObject> _DragDropObjectsList;

		private void WECPOFWindowEnvironment_MouseMove(object sender, MouseEventArgs e) {
			if (_currentlyMovedWin != null) {
				if (IsLeftButtonPressed(e)) {
					// The position is relative to the moved window, which shifts with its
					// transform. After each move the pointer is back near its original offset, so
					// _mouseDownPos is never updated.
					Point newMouseDownPos = e.GetPosition(sender as FrameworkElement);
					if (_resize) {
						// For example, a window 300 wide pressed at X 290 with the pointer now at
						// X 310 becomes 300 - (290 - 310) = 320 wide; it never goes below zero.
						_currentlyMovedWin.Width = Math.Max(0, _currentlyMovedWinWidth - (_mouseDownPos.X - newMouseDownPos.X));
						_currentlyMovedWin.Height = Math.Max(0, _currentlyMovedWinHeight - (_mouseDownPos.Y - newMouseDownPos.Y));
					} else {
						// Only a press in the top 30 pixels moves the window.
						if (_mouseDownPos.Y < 30) {
							if (!(_currentlyMovedWin.RenderTransform is TranslateTransform)) {
								_currentlyMovedWin.RenderTransform = new TranslateTransform();
							}
							TranslateTransform t = _currentlyMovedWin.RenderTransform as TranslateTransform;
							t.X -= _mouseDownPos.X - newMouseDownPos.X;
							t.Y -= _mouseDownPos.Y - newMouseDownPos.Y;

							// The right and bottom edges stay at least 30 pixels past the canvas
							// origin: a 200-wide window dragged to X -190 is set back to -170.
							if (t.X + _currentlyMovedWin.ActualWidth < 30)
								t.X = -_currentlyMovedWin.ActualWidth + 30;
							if (t.Y + _currentlyMovedWin.ActualHeight < 30)
								t.Y = -_currentlyMovedWin.ActualHeight + 30;
						}
					}
				}
			}
		}

		public ObservableCollection<IObject> GetDragDropObjectsList() {
			return _DragDropObjectsList;
		}

		private bool IsLeftButtonPressed(MouseEventArgs e) {
			return e.LeftButton == MouseButtonState.Pressed;
		}

		private void WECPOFWindowEnvironment_MouseDown(object sender, MouseButtonEventArgs e) {
			GenericWPFSLMousedown(sender, e);
		}

		private void WECPOFWindowEnvironment_MouseUp(object sender, MouseButtonEventArgs e) {
			GenericWPFSLMouseup(sender, e);
		}

		/// <summary>
		/// These are the offsets for the next window; _xStaffleBig counts horizontal wrap-arounds.
		/// </summary>
		int _xStaffle, _yStaffle;
		int _xStaffleBig = 1;

		internal void GenericWPFSLMousedown(object sender, MouseButtonEventArgs e) {
			if (sender is WECPOFWin) {
				if ((sender as WECPOFWin).IsEnabled) {
					_resize = false;
					_mouseDownPos = e.GetPosition(sender as FrameworkElement);
					_currentlyMovedWin = sender as WECPOFWin;
					_currentlyMovedWinWidth = _currentlyMovedWin.ActualWidth;
					_currentlyMovedWinHeight = _currentlyMovedWin.ActualHeight;
					// Removing and re-adding the window makes it the last child, which the canvas
					// draws above its siblings.
					Children.Remove(_currentlyMovedWin);
					Children.Add(_currentlyMovedWin);
					// Capture keeps move and up events coming to this window if the pointer leaves
					// it during a drag.
					_currentlyMovedWin.CaptureMouse();
					System.Diagnostics.Debug.WriteLine("Line brought to front" + _currentlyMovedWin.ViewModelName);

					// A press within 20 pixels of both the right and bottom edges resizes instead
					// of moving. In a 300 by 200 window, a press at (290, 185) resizes, while one
					// at (290, 150) does not.
					if (_mouseDownPos.Y > _currentlyMovedWinHeight - 20 && _mouseDownPos.X > _currentlyMovedWinWidth - 20) {
						_resize = true;
					}
				}
			}
		}

		internal void GenericWPFSLMouseup(object sender, MouseButtonEventArgs e) {
			// Once _currentlyMovedWin is cleared, moves are ignored until the next mouse down.
			if (_currentlyMovedWin != null)
				_currentlyMovedWin.ReleaseMouseCapture();
			_currentlyMovedWin = null;
		}

		public void AddWindow(IWECPOFWin wpw) {
			_windows.Add(wpw);
			Children.Add(wpw as UIElement);
		}

		public IWECPOFWin GetNewReportWindow(Eco.Handles.EcoSpace es, string viewmodel, string nameofreport, IWECPOFWindowEnvironment env, out bool wasAccessDenied) {
			wasAccessDenied = false;
			WECPOFWin newWindow;
			// The window is built without a modal flag, a read-only expression or an intended
			// root, and is then switched into report mode.
			newWindow = GetNewWindow(es, viewmodel, env, "", out wasAccessDenied, false, null) as WECPOFWin;
			newWindow.SetReport(nameofreport);

			return newWindow;
		}

		public IWECPOFWin GetNewWindow(Eco.Handles.EcoSpace es, string viewModelName, IWECPOFWindowEnvironment env, string additionalReadOnlyExpression, out bool wasAccessDenied, bool newWindowIsModal, IEcoObject intendedRoot) {
			wasAccessDenied = false;
			WECPOFWin newWindow = new WECPOFWin(es, viewModelName, this);
			// Each window opens 20 pixels lower and further right than the previous one.
			_yStaffle = _yStaffle + 20;	// enables multiple launches
			_xStaffle = _xStaffle + 20;	// enables multiple launches

			newWindow.RenderTransform = new TranslateTransform(_xStaffle, _yStaffle);	// enables multiple launches at same place...

			newWindow.Measure(new Size(Double.MaxValue, Double.MaxValue));
			FrameworkElement f = this.Parent as FrameworkElement;
			// These wrap checks run after the transform is set, so they only affect the next
			// window. With a 600-high parent, a 300-high window placed at Y 320 stays there, and
			// the next one opens at Y 40.
			if (f != null) {  // This is a litle random... but enables for a fine positioning
				if (_yStaffle + newWindow.DesiredSize.Height > f.ActualHeight)
					_yStaffle = 20;
				if (_xStaffle + newWindow.DesiredSize.Width > f.ActualWidth) {
					// The X offset restarts at 20 times the wrap count: after the first wrap the
					// next window opens at X 40, and after the second at X 60.
					_xStaffle = _xStaffleBig * 20;
					_xStaffleBig++;
				}
			}
			newWindow.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));	// this should move the focus into the mousedown handlings
			// Every window made here routes its mouse events to this environment, so all windows
			// share the single drag state above.
			newWindow.MouseDown += new MouseButtonEventHandler(WECPOFWindowEnvironment_MouseDown);
			newWindow.MouseUp += new MouseButtonEventHandler(WECPOFWindowEnvironment_MouseUp);
			newWindow.MouseMove += new MouseEventHandler(WECPOFWindowEnvironment_MouseMove);
			return newWindow;
		}

		internal void wpw_OnContextMenuPopulate(object sender, Eco.ViewModel.Runtime.OnViewModelActionPopulateEventArgs e) {
			// Turns off the automatic form action in context menus populated through this handler.
			e.AddAutoFormAction = false;
		}

		public void WindowIsClosing(IWECPOFWin wECPOFWin, out bool cancel) {
			// SaveChanges

			CommonStuff.CheckAskSave(this, wECPOFWin, out cancel);
			if (cancel)
				return;

			// The window leaves _windows and the modal stack before DisableAllButModal runs. As a
			// result, the next modal window is re-enabled, or every window when none remains.
			_windows.Remove(wECPOFWin);

			if (_modalwindowsstack.Contains(wECPOFWin)) {
				_modalwindowsstack.Remove(wECPOFWin);
			}
			wECPOFWin.RemoveFromWinEnvironment(this);

			UnRegisterRootedWindow(wECPOFWin.GetRoot(), wECPOFWin);

			DisableAllButModal();
			FocusTop();
			wECPOFWin.TearDown();
		}

		private void FocusTop() {
			// The last child is the topmost window; when there are no children, the canvas itself
			// takes focus.
			if (Children.Count > 0)
				Children[Children.Count - 1].Focus();
			else
				Focus();
		}

		public void EnterModalState(IWECPOFWin wECPOFWin, ActionInfoToUseOnOk actionExecuteOnOk, string expressionForModelOkEnable) {
			// The window is pushed first so that DisableAllButModal sees it as the top of the
			// stack.
			_modalwindowsstack.Add(wECPOFWin);

			wECPOFWin.EnterModalState(actionExecuteOnOk, expressionForModelOkEnable);

			DisableAllButModal();
		}

		private void DisableAllButModal() {
			// With an empty stack every tracked window is enabled. Otherwise all windows but the
			// most recently pushed one are disabled, and that one is brought to front.
			IWECPOFWin modalwindow = null;
			if (_modalwindowsstack.Count > 0)
				modalwindow = _modalwindowsstack[_modalwindowsstack.Count - 1];

			foreach (WECPOFWin x in _windows) {
				if (modalwindow == null || modalwindow == x) {
					EnableWindow(x);
				} else {
					if (x != modalwindow)
						DisableWindow(x);
				}
			}
			if (modalwindow != null) {
				BringToFront(modalwindow);
			}
		}

		private void DisableWindow(WECPOFWin x) {
			x.IsEnabled = false;
		}

		private void EnableWindow(WECPOFWin x) {
			if (!x.IsEnabled) {
				x.IsEnabled = true;
			}
		}

		public void BringToFront(IWECPOFWin win) {
			win.BringToFront(this);
		}

		/// <summary>
		/// Pairs a root object with the window showing it, so a second request for the same root
		/// and view model can reuse that window.
		/// </summary>
		internal class EcoObjectWindowTuple {
			internal IEcoObject obj;
			internal IWECPOFWin win;
		}
		List<EcoObjectWindowTuple> _rootedwindows = new List<EcoObjectWindowTuple>();

		public void UnRegisterRootedWindow(IEcoObject viewmodelroot, IWECPOFWin wpw) {
			// The loop runs over a copy so entries can be removed while iterating. Matching is by
			// root reference and view-model name, not by window instance.
			foreach (EcoObjectWindowTuple eowt in _rootedwindows.ToArray()) {
				if (eowt.obj == viewmodelroot && eowt.win.ViewModelName == wpw.ViewModelName) {
					_rootedwindows.Remove(eowt);
				}
			}
		}

		public void RegisterRootedWindow(IEcoObject viewmodelroot, IWECPOFWin wpw, out IWECPOFWin existingInstance) {
			// The first match is returned and wpw is not added; only when nothing matches is wpw
			// recorded.
			foreach (EcoObjectWindowTuple eowt in _rootedwindows) {
				if (eowt.obj == viewmodelroot && eowt.win.ViewModelName == wpw.ViewModelName) {
					existingInstance = eowt.win;
					return;
				}
			}

			_rootedwindows.Add(new EcoObjectWindowTuple() { obj = viewmodelroot, win = wpw });

			existingInstance = null;
		}

		public void ReplaceFirstAndBringSecondForward(IWECPOFWin wpw, IWECPOFWin existingInstance) {
			bool cancel;
			// Closing wpw unregisters every entry for its root and view-model name, which can
			// include the existing instance's entry. That is why the existing instance is
			// registered again below.
			WindowIsClosing(wpw, out cancel);	// do not care about cancel here, as the saving is only postponed, the close will complete
			_rootedwindows.Add(new EcoObjectWindowTuple() { obj = existingInstance.GetRoot(), win = existingInstance });
			BringToFront(existingInstance);
		}

		MenuHandling _MenuHandling;
		public MenuHandling MenuHandling {
			get { return _MenuHandling; }
		}

		/// <summary>
		/// MenuHandling returns null until this is called.
		/// </summary>
		public void InstallMenuHandling(MenuHandling menuHandling) {
			_MenuHandling = menuHandling;
		}

		#region Language Strings
		/// <summary>
		/// These user-visible texts are settable, so the application can replace the English
		/// defaults set in the static constructor.
		/// </summary>
		public static String Text_Styles_Menu { get; set; }
		public static String Text_Save_Button { get; set; }
		public static String Text_Back_Button { get; set; }
		public static String Text_Cancel_Button { get; set; }
		public static String Text_SaveBeforeClose_Question { get; set; }
		public static String Text_DeleteOfObjectInDatabase_Warning { get; set; }
		public static String Text_Loading_Message { get; set; }
		public static String Text_DiscardChanges_Message { get; set; }

		static WECPOFWindowEnvironment() {
			Text_Save_Button = "Save";
			Text_Back_Button = "Back";
			Text_Cancel_Button = "Cancel";
			Text_Styles_Menu = "Styles";
			Text_SaveBeforeClose_Question = "Save before close?";
			Text_DeleteOfObjectInDatabase_Warning = "(Deletion of objects from Database)";
			Text_Loading_Message = "LOADING";
			Text_DiscardChanges_Message = "Discard changes?";
		}
		#endregion
		#region Worktrail / History
		/// <summary>
		/// Each WorkTrailInfo_ method raises OnWorkTrailInfo with the matching kind and only the
		/// fields that kind uses; nothing happens when there are no subscribers.
		/// </summary>
		public void WorkTrailInfo_Seek(string vmname) {
			if (OnWorkTrailInfo != null) OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.Seek, ViewModelName = vmname });
		}
		public void WorkTrailInfo_ModalOk(string vmname) {
			if (OnWorkTrailInfo != null) OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.ModalOk, ViewModelName = vmname });
		}
		public void WorkTrailInfo_ModalCancel(string vmname) {
			if (OnWorkTrailInfo != null) OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.ModalCancel, ViewModelName = vmname });
		}
		public void WorkTrailInfo_ExecuteAction(string vmname, AbstractActionRuntime aa) {
			if (OnWorkTrailInfo != null) OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.ExecuteAction, ViewModelName = vmname, Action = aa });
		}
		public void WorkTrailInfo_BringUpReport(string vmname, string reportname, IObject rootobject) {
			if (OnWorkTrailInfo != null) OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.BringUpReport, ViewModelName = vmname, ReportName = reportname, RootObject = rootobject });
		}
		public void WorkTrailInfo_BringUpView(string vmname, IObject rootobject) {
			if (OnWorkTrailInfo != null) OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.BringUpView, ViewModelName = vmname, RootObject = rootobject });
		}
		public void WorkTrailInfo_Save(string vmname) {
			if (OnWorkTrailInfo != null) OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.Save, ViewModelName = vmname });
		}
		public void WorkTrailInfo_Close(string vmname) {
			if (OnWorkTrailInfo != null) OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.Close, ViewModelName = vmname });
		}
		public void WorkTrailInfo_Cancel(string vmname) {
			if (OnWorkTrailInfo != null) OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.Cancel, ViewModelName = vmname });
		}
		public void WorkTrailInfo_EalAction(string vmname, string expression) {
			if (OnWorkTrailInfo != null) OnWorkTrailInfo(this, new WorkTrailArgs() { Kind = WorkTrailEnum.EalAction, ViewModelName = vmname, Expression = expression });
		}

		public event EventHandler<WorkTrailArgs> OnWorkTrailInfo;
		#endregion

		public void NotifyHeaderUpdate(IWECPOFWin screen, StackPanel sp) {
			// A null StackPanel raises nothing.
			if (sp != null) {
				if (OnNotifyHeaderUpdate != null) OnNotifyHeaderUpdate(this, new HeaderUpdateEventArgs() { Screen = screen, StackPanel = sp });
			}
		}

		public event EventHandler<HeaderUpdateEventArgs> OnNotifyHeaderUpdate;

		public void NewRootObjectInspect(IWECPOFWin screen, ref Eco.ObjectRepresentation.IEcoObject ieo) {
			// Handlers receive the object in the event args and may replace Obj, and the result is
			// written back through ieo. Nothing happens for a null object, for one with no
			// IObject, or when there is no subscriber.
			if (ieo != null && ieo.AsIObject() != null) {
				if (OnNewRootObjectInspect != null) {
					NewRootObjectInspectEventArgs args = new NewRootObjectInspectEventArgs() { Screen = screen, Obj = ieo };
					OnNewRootObjectInspect(this, args);
					ieo = args.Obj;
				}
			}
		}

		public event EventHandler<NewRootObjectInspectEventArgs> OnNewRootObjectInspect;
	}
}
