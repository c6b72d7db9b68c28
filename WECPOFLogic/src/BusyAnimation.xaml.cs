/*
 * Code-behind for a busy animation user control, which only loads its markup.
 */
using System.Windows;

using System.Windows.Controls;

namespace WECPOFLogic
{
	public partial class BusyAnimation : UserControl
	{
		public BusyAnimation()
		{
			this.InitializeComponent();
		}
	}
}
