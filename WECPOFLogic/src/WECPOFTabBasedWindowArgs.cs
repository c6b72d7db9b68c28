using Eco.Handles;
using System;
using System.Windows;
using System.Linq.Expressions;
using Eco.WPF;
using System.Windows.Controls;


namespace WECPOFLogic
{
    /// <summary>
    /// Parameter für Methoden, die fürArgs benötigt werden
    /// </summary>
    public class OnAddWindowArgs : EventArgs 
    {
        public OnAddWindowArgs ()
             : base()
        {
        }

        public WECPOFTabBasedScreen Win;     
    }
    
    /// <summary>
    /// Parameter für Methoden, die für UserZoomForWinType benötigt werden
    /// </summary>
    public class OnUserZoomForWinTypeArgs : EventArgs   
    {
      public OnUserZoomForWinTypeArgs()
      : base()
       {

       }       

        public string ViewName;
        public int ZoomPercentage;
    }
}
