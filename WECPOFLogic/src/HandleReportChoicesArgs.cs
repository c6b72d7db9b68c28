/*
 * Event arguments that carry a report file name, a root object and a view model name.
 */
using Eco.ObjectRepresentation;
using System;

namespace WECPOFLogic
{
    /// <summary>
    /// just defines the args for an event
    /// </summary>
    public class HandleReportChoicesArgs : EventArgs
    {
        public string ReportFileName;
        public IObject Root;
        public string ViewModelName;
    }
}
