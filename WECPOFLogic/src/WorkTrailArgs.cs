/*
 * Event arguments for a work trail entry: its kind, and the action, view model, report, expression
 * and root object involved.
 */
using System;

namespace WECPOFLogic
{
    public class WorkTrailArgs : EventArgs
    {
        public WorkTrailEnum Kind;
        public Eco.Actions.Runtime.AbstractActionRuntime Action;
        public string ViewModelName;
        public string ReportName;
        public string Expression;
        public Eco.ObjectRepresentation.IObject RootObject;
    }
}
