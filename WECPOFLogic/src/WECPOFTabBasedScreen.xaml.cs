/*
 * A WPF user control that hosts a view-model user control in a tab and adds zoom, modal OK and
 * Cancel handling, search-limit prompts and report display. The constructor gives each instance a
 * new Guid identity, enters it as a dirty-list context in the EcoSpace, and swaps in the zoom grid
 * resource. SetEcoSpaceAndVmName must run before the modal, save, root and search operations,
 * because it stores the window environment and creates the common-logic object they share. Zoom
 * flows from the slider to a ScaleTransform on ContentGrid and reports the unscaled viewport size
 * back to the view-model control. Modal OK hands dirty objects to the opening view, runs the OK
 * action through the async service, then closes the tab on the main thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;

using Eco.ViewModel.WPF;
using Eco.Handles;
using Eco.ObjectRepresentation;
using Eco.Services;

namespace WECPOFLogic {
	/// <summary>
	/// Interaction logic for WECPOFTabBasedScreen.xaml
	/// </summary>
	public partial class WECPOFTabBasedScreen : UserControl, IWECPOFWin
	{
		/// <summary>
		/// Parts of the zoom grid resource, looked up by name in SetUpForScrollerWithZoom; _Viewbox
		/// is set only when SetUpForViewbox replaces that layout.
		/// </summary>
		private ScrollViewer _scrollviewer;
		private Slider _zoomSlider;
		private TextBlock _tb;
		private Viewbox _Viewbox;

		/// <summary>
		/// _isModalState is set by EnterModalState and gates DoModalOk, _isClosing stops delete
		/// supervision in SetRoot, and _isReport with _nameOfReport are set by SetIsReport.
		/// </summary>
		private bool _isModalState;
		private bool _isClosing;
		private bool _isReport;
		private string _nameOfReport;

		private IWECPOFWindowEnvironment _winEnv;
		private WECPOFCommonTabBasedScreenLogic _WECPOFCommonTabBasedScreenLogic;
		private ReportViewer _ReportViewer;
		/// <summary>
		/// Element that had keyboard focus when RememberKeyFocus ran; RestoreKeyboardFocus clears
		/// it once it has been applied.
		/// </summary>
		private FrameworkElement _oldkeyfocus;
		
		/// <summary>
		/// The new Guid is stamped on the view model as InstanceIdentity in SetEcoSpaceAndVmName
		/// and SaveContext. InitializeComponent must run first because SetUpForScrollerWithZoom
		/// reparents ContentGrid.
		/// </summary>
		public WECPOFTabBasedScreen(EcoSpace es) {
			_isModalState = false;
			_isClosing = false;
			_isReport = false;
			InitializeComponent();
			
			Identity = Guid.NewGuid();
			es.GetDirtyListForContextService().EnterContext(Identity);

			SetUpForScrollerWithZoom();

			// Once loaded, focus moves to the next focusable element inside the control.
			this.Loaded += (sender, e) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}

		/// <summary>
		/// Replaces the XAML content with the GridForZoomApproach resource and moves ContentGrid
		/// into its Border. The slider is set to 100 last, after its handler is attached, so
		/// Slider_ValueChanged applies the starting scale whenever that value is a change.
		/// </summary>
		private void SetUpForScrollerWithZoom() {
			Content = FindResource("GridForZoomApproach") as Grid;

			_scrollviewer = FindName(this.Content as Grid, "ScrollViewer") as ScrollViewer;
			_scrollviewer.SizeChanged += new SizeChangedEventHandler(scrollviewer_SizeChanged);
			Border border = FindName(this.Content as Grid, "Border") as Border;
			_tb = FindName(this.Content as Grid, "TextBlock") as TextBlock;
			_zoomSlider = FindName(this.Content as Grid, "Slider") as Slider;
			_zoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);
			border.Child = ContentGrid;
			_zoomSlider.Value = 100;
		}

		/// <summary>
		/// Passes the viewport in unscaled content units: at 200%, an 800x600 viewport is reported
		/// as 400x300, the space the content really gets after scaling.
		/// </summary>
		private void scrollviewer_SizeChanged(object sender, SizeChangedEventArgs e) {
			double zoomFactor = _zoomSlider.Value / 100;
			viewModelUC.ParentViewportSizeInformation((sender as ScrollViewer).ViewportWidth / zoomFactor, (sender as ScrollViewer).ViewportHeight / zoomFactor);
		}

		/// <summary>
		/// Applies the zoom, then, in a WECPOFTabBased environment, records the rounded percentage
		/// under the view model's name.
		/// </summary>
		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			SetZoomInternal(e.NewValue);
			if (WinEnv is WECPOFTabBased)
				(WinEnv as WECPOFTabBased).ZoomForWindowChangedValue(ViewModelUC.ViewModelName, (int)Math.Round(e.NewValue));
		}

		/// <summary>
		/// Setting the slider can also raise Slider_ValueChanged, which reapplies the same scale
		/// and records the zoom with the environment.
		/// </summary>
		public void SetZoom(double zoom) {
			_zoomSlider.Value = zoom;
			SetZoomInternal(zoom);
		}

		/// <summary>
		/// zoom is a percentage: 150 gives a factor of 1.5, a uniform 1.5 scale on ContentGrid,
		/// header text "150%", and the viewport divided by 1.5 sent to the view-model control.
		/// </summary>
		private void SetZoomInternal(double zoom) {
			double zoomFactor = zoom / 100;
			ContentGrid.LayoutTransform = new ScaleTransform {
				ScaleX = zoomFactor,
				ScaleY = zoomFactor
			};
			_tb.Text = Math.Round(zoomFactor * 100).ToString() + "%";
			viewModelUC.ParentViewportSizeInformation(_scrollviewer.ViewportWidth / zoomFactor, _scrollviewer.ViewportHeight / zoomFactor);
		}


		/// <summary>
		/// Depth-first search by Name. A ContentControl whose Content carries the name returns that
		/// content directly. Otherwise each visual child is checked and then searched recursively,
		/// and the first match wins. Returns null for a null start or when nothing matches.
		/// </summary>
		private FrameworkElement FindName(FrameworkElement fe, string name) {
			if (fe == null)
				return null;
			if (fe is ContentControl && (fe as ContentControl).Content is FrameworkElement && ((fe as ContentControl).Content as FrameworkElement).Name == name) {
				return (fe as ContentControl).Content as FrameworkElement;
			} else {
				int cNum = VisualTreeHelper.GetChildrenCount(fe);
				for (int i = 0; i < cNum; i++) {
					FrameworkElement element = VisualTreeHelper.GetChild(fe, i) as FrameworkElement;
					if (element.Name == name) return element;
					FrameworkElement fel = FindName(element, name);
					if (fel != null) return fel;
				}
				return null;
			}
		}

		/// <summary>
		/// Alternative layout that makes a top-left Viewbox holding ContentGrid the whole content.
		/// vb_LayoutUpdated then keeps the view-model control sized to this control's aspect ratio.
		/// </summary>
		public void SetUpForViewbox() {
			_Viewbox = new Viewbox() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Name = "TheViewBox" };
			this.Content = _Viewbox;
			_Viewbox.Child = ContentGrid;
			_Viewbox.LayoutUpdated += new EventHandler(vb_LayoutUpdated);
		}

		/// <summary>
		/// Runs on every layout pass and resizes viewModelUC so the Viewbox fills this control's
		/// shape.
		/// </summary>
		private void vb_LayoutUpdated(object sender, EventArgs e) {
			if (viewModelUC.ViewModel != null && _Viewbox != null) {
				double viewboxScale = 1;
				// Get the content presenter of the Viewbox, which has the zoom ScaleTransform
				ContainerVisual contentPresenter = VisualTreeHelper.GetChild(_Viewbox, 0) as ContainerVisual;
				if (contentPresenter != null) {
					// get the scale transform
					ScaleTransform transform = contentPresenter.Transform as ScaleTransform;
					if (transform != null && transform.ScaleX > 1) {
						// Viewbox is zoomed in
						viewboxScale = transform.ScaleX;
					}
				}
				if (this.ActualWidth - _Viewbox.ActualWidth < 20
					&& this.ActualHeight - _Viewbox.ActualHeight < 20
					&& viewboxScale <= 1.1) {
					//we stop overriding Width or Height if they are already set
					//but don't stop when viewbox is zoomed in
					return;
				}
				// Content size is the row and column grid plus two extra rows and columns, times
				// the cell height and width.
				double numRows = viewModelUC.ViewModel.RowCount + 2;
				double numCols = viewModelUC.ViewModel.ColCount + 2;
				double height = numRows * viewModelUC.ViewModel.RowHeight;
				double width = numCols * viewModelUC.ViewModel.ColWidth;
				double viewboxAspect = this.ActualWidth / this.ActualHeight;
				double contentAspect = width / height;
				double newwidth;
				double newheight;
				// The content is padded in one direction to match this control's aspect. For
				// example, content 400 wide and 200 high (aspect 2) in a 600x600 control (aspect
				// 1) becomes 400x400.
				if (contentAspect > viewboxAspect) {
					newwidth = width;
					newheight = width / viewboxAspect;
				} else {
					newwidth = viewboxAspect * height;
					newheight = height;
				}
				if (viewboxScale > 1) {
					// Viewbox is zoomed in, the panel will be zoomed in proportion
					newheight = viewModelUC.ActualHeight * viewboxScale;
					newwidth = viewModelUC.ActualWidth * viewboxScale;
				}
				//to reduce recursion round
				newwidth = Math.Round(newwidth * 100) / 100;
				newheight = Math.Round(newheight * 100) / 100;
				// Sizes are compared at two decimals so an unchanged size is not written again.
				// Infinite values are never assigned; one appears when ActualHeight is zero,
				// because the aspect becomes infinite.
				if (newwidth != Math.Round(viewModelUC.ActualWidth * 100) / 100 && !Double.IsInfinity(newwidth))
					viewModelUC.Width = newwidth;
				if (newheight != Math.Round(viewModelUC.ActualHeight * 100) / 100 && !Double.IsInfinity(newheight))
					viewModelUC.Height = newheight;
			}
		}

		/// <summary>
		/// Saves only when the common logic exists and accepts the save despite potential errors.
		/// The view model is stamped with Identity, the Guid entered as dirty-list context in the
		/// constructor, before SaveContextBasedOnInstanceIdentity runs.
		/// </summary>
		public void SaveContext() {
			if (_WECPOFCommonTabBasedScreenLogic != null)
				if (_WECPOFCommonTabBasedScreenLogic.CheckIfSaveReallyIsOkDueToPotentialErrors()) {
					_winEnv.WorkTrailInfo_Save(ViewModelUC.ViewModelName);

					ViewModelUC.ViewModel.InstanceIdentity = Identity;
					ViewModelUC.ViewModel.SaveContextBasedOnInstanceIdentity();
				}
		}

		public Eco.ViewModel.WPF.ViewModelWPFUserControl ViewModelUC {
			get { return viewModelUC; }
		}

		public Guid Identity { get; private set; }

		/// <summary>
		/// Empty string when no view model is loaded.
		/// </summary>
		public string ViewModelIdentity {
			get {
				if (viewModelUC.ViewModel != null)
					return viewModelUC.ViewModel.RootViewModelClass.Identity;
				else return "";
			}
		}

		public ActionInfoToUseOnOk ActionExecuteOnOk { get; private set; }

		public Eco.ViewModel.WPF.ViewModelWPFUserControl UserControl {
			get { return viewModelUC; }
		}

		/// <summary>
		/// Stores the OK action and the enabling expression, then refreshes header text and buttons
		/// through the common logic.
		/// </summary>
		void IWECPOFWin.EnterModalState(ActionInfoToUseOnOk actionExecuteOnOk, string expressionForModelOkEnable) {
			ActionExecuteOnOk = actionExecuteOnOk;
			ExpressionForModelOkEnable = expressionForModelOkEnable;
			_isModalState = true;
			UpdateHeaderText();

		}

		public bool IsModalState {
			get { return _isModalState; }
		}

		/// <summary>
		/// Needs both modal state and the common logic's OK flag; DoModalOk uses it as its guard.
		/// </summary>
		public bool IsModalOkEnabled() {
			return IsModalState && _WECPOFCommonTabBasedScreenLogic.IsOkEnabled;
		}

		/// <summary>
		/// With an environment and an OK action, the tab view stack first hands dirty objects back
		/// to the opening view and switches context, and returns the tab item. Without an action,
		/// the screen simply closes with true.
		/// </summary>
		public void DoModalOk() {
			if (!IsModalOkEnabled()) return;

			if (_winEnv != null && ActionExecuteOnOk != null) {
				_winEnv.WorkTrailInfo_ModalOk(viewModelUC.ViewModelName);
				try {
					EcoSpace es = GetEcoSpace();
					System.Windows.Controls.TabItem tabitem;
					(_winEnv as WECPOFTabBased).WECPOFTabViewStackLogic.HandOverDirtyObjectsFromAndSwitchContextToOpeningViewOfModal(this, out tabitem);
					// The OK action runs now if on the async thread. Then, on the main thread, the
					// tab's content is set back to this screen and the screen is closed with true.
					es.GetAsyncSupportService().PerformTaskNowIfInAsyncThread(() => {
						_winEnv.MenuHandling.ExecuteModalOkAction(this, ActionExecuteOnOk);
						es.GetAsyncSupportService().DispatchTaskToMainThread(() => {
							tabitem.Content = this;
							(_winEnv as WECPOFTabBased).WECPOFTabViewStackLogic.Close(this, true);
						});
					});
				} catch (Exception ex) {
					// Exceptions raised while starting the OK action are shown to the user instead
					// of propagating.
					MessageBox.Show("Problem with ExecuteModalOkAction " + ex.Message);
				}
			} else (_winEnv as WECPOFTabBased).WECPOFTabViewStackLogic.Close(this, true);
		}

		/// <summary>
		/// Logs the cancel in the work trail, then closes with false.
		/// </summary>
		public void DoModalCancel() {
			_winEnv.WorkTrailInfo_ModalCancel(viewModelUC.ViewModelName);
			(_winEnv as WECPOFTabBased).WECPOFTabViewStackLogic.Close(this, false);
		}

		private void Button_Ok_Click(object sender, RoutedEventArgs e) {
			DoModalOk();
		}

		private void Button_Cancel_Click(object sender, RoutedEventArgs e) {
			DoModalCancel();
		}

		#region IWECPOFWin
		string IWECPOFWin.ViewModelName {
			get { return viewModelUC.ViewModelName; }
			set { viewModelUC.ViewModelName = value; }
		}
		void IWECPOFWin.BringToFront(IWECPOFWindowEnvironment env) { }
		
		void IWECPOFWin.RemoveFromWinEnvironment(IWECPOFWindowEnvironment wECPOFWindowEnvironment) { }
		
		IEcoObject IWECPOFWin.GetRoot() {
			return viewModelUC.RootObject;
		}

		/// <summary>
		/// Clears the root, then marks the screen as scheduled for teardown before the view-model
		/// teardown and the common-logic teardown are dispatched to the main thread, where the
		/// common logic is also released.
		/// </summary>
		void IWECPOFWin.TearDown() {
			viewModelUC.RootObject = null;
			IAsyncSupportService asy = GetEcoSpace().GetAsyncSupportService();
			asy.PerformTaskNowIfInAsyncThread(() => {
				IsScheduledForTearDown = true;
				asy.DispatchTaskToMainThread(() => {
					viewModelUC.Teardown();
					if (_WECPOFCommonTabBasedScreenLogic != null)
						_WECPOFCommonTabBasedScreenLogic.TearDown();
					_WECPOFCommonTabBasedScreenLogic = null;
				});
			});
		}

		public bool IsScheduledForTearDown { get; private set; }

		public bool IsClosing() {
			return _isClosing;
		}

		/// <summary>
		/// Once set, SetRoot stops supervising the new root for deletion.
		/// </summary>
		internal void SetIsClosing() {
			_isClosing = true;
		}

		EcoSpace IWECPOFWin.GetEcoSpace() {
			return viewModelUC.EcoSpace;
		}
		IExternalVariableList IWECPOFWin.GetVariables() {
			return viewModelUC.ViewModel.GetIExternalVariableList();
		}

		bool IWECPOFWin.IsReport {
			get { return _isReport; }
		}

		/// <summary>
		/// Only records the flag and name; InitReport builds the report view.
		/// </summary>
		public void SetIsReport(string nameofreport) {
			_isReport = true;
			_nameOfReport = nameofreport;
		}

		/// <summary>
		/// The environment may replace the root through the ref parameter before it is assigned.
		/// The supervision call below is not null-checked, so SetEcoSpaceAndVmName must already
		/// have run.
		/// </summary>
		void IWECPOFWin.SetRoot(IEcoObject viewmodelroot) {
			if (WinEnv != null)
				WinEnv.NewRootObjectInspect(this, ref viewmodelroot);
			viewModelUC.RootObject = viewmodelroot;

			if (!_isClosing) {
				_WECPOFCommonTabBasedScreenLogic.SuperwiseForDeleteAndCloseWindowIfDelete(viewmodelroot);
			}
		}

		public IWECPOFWindowEnvironment WinEnv {
			get { return _winEnv; }
		}

		#endregion

		/// <summary>
		/// Stores the environment, builds the common logic bound to this screen and its view-model
		/// control, and subscribes to its search-limit notice. If a view model is already loaded,
		/// it is stamped with Identity.
		/// </summary>
		internal void SetEcoSpaceAndVmName(EcoSpace es, string viewModelName, WECPOFTabBased wecpoftabbased, string additionalReadOnlyExpression) {
			_winEnv = wecpoftabbased;
			viewModelUC.ExternalExpressionForReadOnly = additionalReadOnlyExpression;
			_WECPOFCommonTabBasedScreenLogic = new WECPOFCommonTabBasedScreenLogic(_winEnv, es, viewModelName, viewModelUC, this);
			_WECPOFCommonTabBasedScreenLogic.NotifyAboutSearchLimit += new EventHandler<NotifyAboutSearchLimitArgs>(_WECPOFCommonTabBasedScreenLogic_NotifyAboutSearchLimit);
			viewModelUC.LayoutGrid.SetResourceReference(Panel.BackgroundProperty, "WECPOFWinContentBackgroundBrush");
			if (ViewModelUC.ViewModel != null)
				ViewModelUC.ViewModel.InstanceIdentity = Identity;
		}

		/// <summary>
		/// Shows a centred popup inside ContentGrid stating the current limit, with an Extend
		/// search button whose Tag holds the popup so the click handler can close it. StaysOpen
		/// false lets an outside click close it, and p_Closed then removes it from the grid.
		/// </summary>
		private void _WECPOFCommonTabBasedScreenLogic_NotifyAboutSearchLimit(object sender, NotifyAboutSearchLimitArgs e) {
			Popup p = new Popup();
			p.Placement = PlacementMode.Center;
			p.Margin = new Thickness(8);
			p.PopupAnimation = PopupAnimation.Fade;
			p.StaysOpen = false;
			Border b = new Border() { BorderThickness = new Thickness(3), BorderBrush = new SolidColorBrush(Colors.Gray) };
			StackPanel sp = new StackPanel() { Background = new SolidColorBrush(Colors.WhiteSmoke) };
			b.Child = sp;
			p.Child = b;
			ContentGrid.Children.Add(p);
			p.Closed += new EventHandler(p_Closed);
			p.IsOpen = true;
			p.IsEnabled = true;
			sp.Children.Add(new TextBlock() { Foreground = new SolidColorBrush(Colors.Black), Text = String.Format("The Search returned more than {0} rows\r\nDo you want to see more rows?", e.CurrentLimit), Margin = new Thickness(8) });
			Button bu = new Button() { Content = new TextBlock() { Text = "Extend search" }, Margin = new Thickness(8) };
			bu.Click += new RoutedEventHandler(b1_Click);
			sp.Children.Add(bu);
			bu.Tag = p;
		}

		private void p_Closed(object sender, EventArgs e) {
			ContentGrid.Children.Remove(sender as Popup);
		}

		/// <summary>
		/// Closing the popup also triggers its removal from the grid; the limit is then raised with
		/// DoubleSearchLimit and the search rerun.
		/// </summary>
		private void b1_Click(object sender, RoutedEventArgs e) {
			((sender as Button).Tag as Popup).IsOpen = false;
			_WECPOFCommonTabBasedScreenLogic.DoubleSearchLimit();
			_WECPOFCommonTabBasedScreenLogic.ExecuteSearch();
		}

		public EcoSpace GetEcoSpace() {
			return viewModelUC.EcoSpace;
		}

		internal void UpdateHeaderText() {
			if (_WECPOFCommonTabBasedScreenLogic != null)
				_WECPOFCommonTabBasedScreenLogic.UpdateHeaderTextAndButtonsAndCheckDeletetionOfRoot();
		}

		/// <summary>
		/// Builds a ReportViewer from the current root, the variables and the EcoSpace with the
		/// environment's style dictionary, and makes it the whole content.
		/// </summary>
		void IWECPOFWin.InitReport(string nameofreport) {
			_ReportViewer = new ReportViewer();
			_ReportViewer.PerformReport(viewModelUC.RootObject, viewModelUC.ViewModel.GetIExternalVariableList(), GetEcoSpace().GetType(), GetEcoSpace(), nameofreport, _winEnv.CurrentStyleDict);
			// viewbox problem solution
			_ReportViewer.documentViewer1.VerticalAlignment = VerticalAlignment.Stretch;
			_ReportViewer.documentViewer1.HorizontalAlignment = HorizontalAlignment.Stretch;
			this.Content = null;
			this.Content = _ReportViewer;
		}

		/// <summary>
		/// This method and the two below return false or do nothing until SetEcoSpaceAndVmName has
		/// created the common logic.
		/// </summary>
		internal bool IsSeeker() {
			if (_WECPOFCommonTabBasedScreenLogic == null) return false;
			return _WECPOFCommonTabBasedScreenLogic.IsSeeker;
		}

		internal bool HasExecuteOnInitialShow() {
			if (_WECPOFCommonTabBasedScreenLogic == null) return false;
			return _WECPOFCommonTabBasedScreenLogic.HasExecuteOnInitialShow;
		}

		internal void ExecuteSearch() {
			if (_WECPOFCommonTabBasedScreenLogic == null) return;
			_WECPOFCommonTabBasedScreenLogic.ExecuteSearch();
		}

		public void KeyboardFocusFirstTime() { }

		/// <summary>
		/// Records the focused element only when focus lies inside this control; otherwise any
		/// earlier record is cleared.
		/// </summary>
		internal void RememberKeyFocus() {
			_oldkeyfocus = null;
			if (this.IsKeyboardFocusWithin)
				_oldkeyfocus = Keyboard.FocusedElement as FrameworkElement;
		}

		/// <summary>
		/// Waits 100 ms on a thread-pool thread, then focuses the remembered element on the UI
		/// thread and forgets it. The null check is repeated there because the field may change
		/// during the wait.
		/// </summary>
		internal void RestoreKeyboardFocus() {
			if (_oldkeyfocus != null) {
				ThreadPool.QueueUserWorkItem((o) => {
					Thread.Sleep(100);
					this.Dispatcher.Invoke((Action)(() => {
						if (_oldkeyfocus != null)
							_oldkeyfocus.Focus();
						_oldkeyfocus = null;
					}));
				});
			}
		}

		public string ExpressionForModelOkEnable { get; set; }

		/// <summary>
		/// Asks the view-model control to recompute its layout size whenever the scroll viewer
		/// resizes.
		/// </summary>
		private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e) {
			ViewModelUC.ReconsiderLayoutSize();

		}

		private void ScrollViewer_LayoutUpdated(object sender, EventArgs e) {
		}

		private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
		}

		private void ScrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e) {
		}

		public bool WillbeShownAsModal { get; set; }
	}


}
