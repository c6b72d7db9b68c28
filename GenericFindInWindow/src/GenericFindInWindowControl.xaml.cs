/*
 * A find bar that sits over a window. InstallInWindow hooks Ctrl+F on the owner element to show
 * the bar. The search box's text-change handler walks the owner's visual tree and outlines, in
 * yellow, every TextBlock, TextBox or menu item whose text contains the query, ignoring case. Each
 * adorner added is kept in a list so the next search, or hiding the bar, removes the old outlines
 * first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GenericFindInWindow
{
	public partial class GenericFindInWindowControl : UserControl
	{
		private UIElement _win;
		List<MyAdorner> _listOfAdorners = new List<MyAdorner>();

		public GenericFindInWindowControl()
		{
			this.InitializeComponent();
		}

		public void InstallInWindow(UIElement owner)
		{
			_win = owner;
			// Removing before adding means a repeated InstallInWindow call leaves one handler, not
			// two.
			_win.KeyDown -= new KeyEventHandler(_win_KeyDown);
			_win.KeyDown += new KeyEventHandler(_win_KeyDown);
			this.Visibility = System.Windows.Visibility.Hidden;
			Panel.SetZIndex(this, 10000);
		}

		//look for CTRL DOWN+F keydown handling
		void _win_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.F)
			{
				if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					ShowThis();
				}
			}
		}

		public void ShowThis()
		{
			this.Visibility = System.Windows.Visibility.Visible;
			SearchBox.Focus();
		}

		private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			MainFindLoop(SearchBox.Text, _win);
		}

		private void SearchBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Escape)
			{
				HideThis();
			}
		}

		public void HideThis()
		{
			this.Visibility = System.Windows.Visibility.Hidden;
			SearchBox.Text = "";
			CleanAwayOldMarkings();
		}

		private void MainFindLoop(string searchstr, UIElement mainWindow)
		{
			CleanAwayOldMarkings();

			// An empty query only clears old outlines and marks nothing.
			if (!string.IsNullOrEmpty(searchstr))
			{
				// CheckAdorn lowers the target text too, so "save" finds "Save As".
				var match = searchstr.ToLower();
				InnerFindLoop(match, mainWindow);
			}
		}

		private void InnerFindLoop(string match, DependencyObject dp)
		{
			if (dp == null) return;

			var count = VisualTreeHelper.GetChildrenCount(dp);
			for (int i = 0; i < count; i++)
			{
				var current = VisualTreeHelper.GetChild(dp, i);

				// Children are searched before the type check, so elements nested inside a TextBox
				// or TextBlock are visited too.
				InnerFindLoop(match, current);

				if(current is TextBlock)
				{
					CheckAdorn(match, (current as TextBlock).Text, current as UIElement);
				}
				else if(current is TextBox)
				{
					CheckAdorn(match, (current as TextBox).Text, current as UIElement);
				}
				else if (current is MenuItem)
				{
					// Menu items are also searched through their Items collection, using the
					// headers of nested items.
					InnerMenuLoop(match, current as MenuItem);
				}
			}
		}

		private void InnerMenuLoop(string match, MenuItem menuItem)
		{
			var text = "";
			if (menuItem.Header is string)
				text = menuItem.Header as string;
			else if (menuItem.Header is TextBlock)
				text = (menuItem.Header as TextBlock).Text;

			// A header that is empty, or neither a string nor a TextBlock, stops here, so its
			// sub-items are not searched either.
			if (text == "") return;

			CheckAdorn(match, text, menuItem);
			foreach (var item in menuItem.Items)
			{
				if (item is MenuItem)
				{
					InnerMenuLoop(match, item as MenuItem);
				}
			}
		}

		private void CheckAdorn(string match, string targettext, UIElement uIElement)
		{
			if (targettext.ToLower().Contains(match))
			{
				// The search box is skipped because its own text always contains the query.
				if (uIElement != SearchBox)
					Adorn(uIElement);
			}
		}

		private void CleanAwayOldMarkings()
		{
			foreach (var matchAdorner in _listOfAdorners)
			{
				var parent = VisualTreeHelper.GetParent(matchAdorner);
				// An adorner that is no longer in an adorner layer is only dropped from the list.
				if (parent is AdornerLayer)
				{
					(parent as AdornerLayer).Remove(matchAdorner);
				}
			}
			_listOfAdorners.Clear();
		}

		private void Adorn(UIElement elem)
		{
			// If the element has no adorner layer, it is neither outlined nor tracked.
			var adornerlayer = AdornerLayer.GetAdornerLayer(elem);
			if (adornerlayer != null)
			{
				var newAdorner = new MyAdorner(elem);
				adornerlayer.Add(newAdorner);
				_listOfAdorners.Add(newAdorner);
			}
		}

		//our custom adorner
		public class MyAdorner : Adorner
		{
			public MyAdorner(UIElement targetElement) : base(targetElement) { }

			protected override void OnRender(DrawingContext drawingContext)
			{
				// The rectangle starts at the element's origin and takes its desired size.
				Rect adornedElementRect = new Rect(this.AdornedElement.DesiredSize);
				drawingContext.DrawRectangle(null, new Pen( new SolidColorBrush(System.Windows.Media.Colors.Yellow), 3), adornedElementRect);
			}
		}

		private void HideButton_Click(object sender, RoutedEventArgs e)
		{
			HideThis();
		}

	}

}
