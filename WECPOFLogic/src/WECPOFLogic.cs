/*
 * Asks the user what to do with the objects changed in a window's context before the window
 * closes. Both methods read the dirty list for the window's Identity from its EcoSpace, show a
 * Yes/No/Cancel box and set an out flag that tells whether the close must stop. Each discard path
 * first records the cancel in the work trail, then discards every dirty object through the
 * persistence service.
 */
using System.Windows;

using Eco.Services;
using Eco.ObjectRepresentation;
using System.Linq;
using Eco.Actions.Runtime;
using Eco.ViewModel.Runtime;

namespace WECPOFLogic
{
    public static class CommonStuff
    {
        /// <summary>
        /// Yes discards every change, No keeps the changes, and Cancel sets canceledTheCancel. When
        /// the window or its EcoSpace is null, nothing is asked. Otherwise the question is shown
        /// even if no object is dirty.
        /// </summary>
        public static void CheckThenCancel( IWECPOFWindowEnvironment winEnv, IWECPOFWin wECPOFWin, out bool canceledTheCancel)
        {
            canceledTheCancel = false;

            if (wECPOFWin != null && wECPOFWin.GetEcoSpace() != null)
            {
                var list = EcoServiceHelper.GetDirtyListForContextService(wECPOFWin.GetEcoSpace()).GetContextDirtyList(wECPOFWin.Identity);
                var rst = MessageBox.Show(WECPOFWindowEnvironment.Text_DiscardChanges_Message, "", MessageBoxButton.YesNoCancel);

                canceledTheCancel = rst == MessageBoxResult.Cancel;
                if (canceledTheCancel) return;

                if (rst == MessageBoxResult.Yes)
                {
                    winEnv.WorkTrailInfo_Cancel(wECPOFWin.ViewModelName);
                    // The discard runs through PerformTaskNowIfInAsyncThread. It loops over a copy
                    // of the dirty list, so the live list is not enumerated while objects are
                    // discarded.
                    EcoServiceHelper.GetAsyncSupportService(wECPOFWin.GetEcoSpace()).PerformTaskNowIfInAsyncThread(() =>
                    {
                        foreach (var obj in list.ToArray())
                            EcoServiceHelper.GetPersistenceService(wECPOFWin.GetEcoSpace()).DiscardChanges((IEcoObject)obj);
                    });
                }
                else
                {
                    // no to question to discard changes -meaning OK
                }
            }
        }
        // true-> ABORT close
        public static void CheckAskSave(IWECPOFWindowEnvironment winEnv, IWECPOFWin wECPOFWin, out bool cancel)
        {
            // cancel stays false unless the user picks Cancel. A null or empty dirty list means no
            // question is asked.
            cancel = false;

            if (wECPOFWin.GetEcoSpace()!=null  )
            {
                var list = EcoServiceHelper.GetDirtyListForContextService(wECPOFWin.GetEcoSpace()).GetContextDirtyList(wECPOFWin.Identity);
                if (list != null && list.Count > 0)
                {
                    string s="";
                    var vaLoop = list.ToArray();
                    // Only whether some dirty object is deleted matters. The first deleted object
                    // adds the warning on a new line and ends the scan, so three dirty objects
                    // with the second deleted give the question plus one warning.
                    foreach (var va in vaLoop)
                    {
                        if (va.Deleted)
                        {
                            s = "\r\n" + WECPOFWindowEnvironment.Text_DeleteOfObjectInDatabase_Warning;
                            break;
                        }
                    }





                    var rst = MessageBox.Show(WECPOFWindowEnvironment.Text_SaveBeforeClose_Question+s, "", MessageBoxButton.YesNoCancel);
                    if (rst == MessageBoxResult.Cancel)
                    {
                        cancel = true;
                        return;
                    }

                   

                    // No discards the changes the same way as Yes does in CheckThenCancel. Yes
                    // saves the window's context and lets the close go on.
                    if (rst == MessageBoxResult.No)
                    {
                        winEnv.WorkTrailInfo_Cancel(wECPOFWin.ViewModelName);
                        EcoServiceHelper.GetAsyncSupportService(wECPOFWin.GetEcoSpace()).PerformTaskNowIfInAsyncThread(() =>
                        {
                            foreach (var obj in list.ToArray())
                                EcoServiceHelper.GetPersistenceService(wECPOFWin.GetEcoSpace()).DiscardChanges((IEcoObject)obj);
                        });
                    }
                    else
                    {
                        wECPOFWin.SaveContext();
                        cancel = false;
                    }



                }
            }
        }
    }

    /// <summary>
    /// Holds a root object, an action and its variables together, with no behaviour of its own.
    /// </summary>
    public class ActionInfoToUseOnOk
    {
        public IEcoObject Root;
        public AbstractActionRuntime AbstractAction;
        public IExternalVariableList Variables;
    }
}
