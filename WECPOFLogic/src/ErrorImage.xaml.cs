/*
 * Code-behind for an error image user control, which only loads its markup.
 */
using System.Windows;

using System.Windows.Controls;




using System.Windows.Media.Animation;


namespace WECPOFLogic
{
	public partial class ErrorImage : UserControl
	{
		public ErrorImage()
		{
			this.InitializeComponent();
		}
	}
}
