/*
 * Event arguments carrying a tab item and an IWECPOFWin window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WECPOFLogic
{
	public class OnContentSwitchEventArgs : EventArgs {
		public TabItem TabItem;
		public IWECPOFWin WECPOFWin;
	}
}
