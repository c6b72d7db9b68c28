/*
 * Event arguments passed after a menu is filled: the view model class, the command target, the
 * menu or context menu, and whether it is the main menu.
 */
using System;
using Eco.ViewModel.Runtime;
using System.Windows.Controls;
using System.Windows;
namespace WECPOFLogic
{
    public class AfterMenuPopulateArgs : EventArgs
    {
        public ViewModelClass ViewModelClass;
        public FrameworkElement CommandTarget;
        public ContextMenu ContextMenu;
        public Menu Menu;
        public bool IsMainMenu = false;


    }
}
