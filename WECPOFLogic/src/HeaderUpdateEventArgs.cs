/*
 * Event arguments that pass a header StackPanel together with the screen it belongs to.
 */
using System.Windows.Controls;

using Eco.ObjectRepresentation;

namespace WECPOFLogic
{
    public class HeaderUpdateEventArgs : System.EventArgs
    {
        public StackPanel StackPanel;
        public IWECPOFWin Screen;
    } 
    
}
