/*
 * Event argument types: one carries the new screen with its EcoSpace, view model name and
 * environment; the other carries a view model and its current search limit.
 */
using System;
using System.Windows.Threading;
using Eco.Handles;
using Eco.ViewModel.Runtime;

namespace WECPOFLogic
{
    public class ScreenCreatedArgs : EventArgs
    {
        public EcoSpace EcoSpace;
        public string ViewModelName;
        public IWECPOFWindowEnvironment Env;
        public WECPOFTabBasedScreen Screen;
    }

    public class NotifyAboutSearchLimitArgs : EventArgs
    {
        public ViewModel ViewModel;
        public int CurrentLimit;
    }
}
