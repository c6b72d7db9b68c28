/*
 * A routed UI command tied to a view model class and an action. It builds hover hints from the
 * action's enabled or disabled hint and raises an event when its suggested visibility changes.
 */
using System;

using System.Windows.Input;
using System.Windows;
using Eco.Actions.Runtime;
using Eco.ViewModel.Runtime;

namespace WECPOFLogic
{
    public class WecpofCommand : RoutedUICommand
    {

        public ViewModelClass ViewModelClass;
        public AbstractActionRuntime AbstractAction;

        /// <summary>
        /// Drops the references and every event subscriber, so the command no longer keeps them
        /// alive.
        /// </summary>
        public void TearDown()
        {
            ViewModelClass=null;
            AbstractAction=null;
           OnSuggestedVisibleChanged = null;
            BagageForVisible=null;
        }


        public WecpofCommand(string pres, string name, Type t, AbstractActionRuntime aa, ViewModelClass vc)
            : base(pres, name, t)
        {
            ViewModelClass = vc;
            AbstractAction = aa;
           
        }



        public string HintText;
        /// <summary>
        /// Returns null when there is no action. Otherwise it returns the command Text, a space and
        /// the matching hint, so Text Save with the enabled hint stores changes gives Save stores
        /// changes. Without a hint it returns the Text alone.
        /// </summary>
        public object GetHintText(bool enable)
        {
            string res = null;

            if (AbstractAction == null)   return res;

            if (enable)
                res = Text+ " "+ AbstractAction.HintWhenEnabled;
            else
                res = Text +" "+ AbstractAction.HintWhenDisabled;

            if (res == Text + " ") return Text;

            return res;       
        }

 
        bool _suggestedVisibleSetAtleastOnce=false;
        bool _suggestedVisible = true;
        public bool SuggestedVisible
        {
            get
            {
                return _suggestedVisible;
            }
            set
            {
                // The first set always raises OnSuggestedVisibleChanged, even for the default
                // true. Later sets raise it only when the value changes.
                if (_suggestedVisible != value || !_suggestedVisibleSetAtleastOnce)
                {
                    _suggestedVisible = value;
                    _suggestedVisibleSetAtleastOnce = true;
                    if (OnSuggestedVisibleChanged != null)
                        OnSuggestedVisibleChanged(this, EventArgs.Empty);                    
                }

            }
        }

        public object BagageForVisible{get;set;}

        public event EventHandler<EventArgs> OnSuggestedVisibleChanged;

    }
}
