/*
 * Event arguments for a new root object and its screen, plus an extension that lets callers read a
 * control's IsFocused property as a method call.
 */
using System;
using System.Windows.Controls;

using Eco.ObjectRepresentation;

namespace WECPOFLogic
{
    public class NewRootObjectInspectEventArgs : EventArgs
    {
        public IEcoObject Obj;
        public IWECPOFWin Screen;
    }

    public static class CompabilityExtensions
    {
        public static bool IsFocused(this Control control)
        {
            return control.IsFocused;
        }
    }
}
