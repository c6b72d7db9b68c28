using System.Linq;
using Eco.Persistency;
using Eco.Persistency.Serialization;
using Eco.ModelLayer;
using Eco.Services;
using AppCompleteGenericCommon;
using System.Data.Common;

namespace AppCompleteGenericCommon
{
    // all application logic and services related to the specific application is acessible through this interface
    // NB! the implementations of this brige shall be thread safe since serveral viewers are working towards the same database at the
    // same time, each has its own thread and thus calls these methods from the different threads
    public interface IAppBridge
    {
        void EnsureVersioningTablesInDB(string dbidstr);
        void EnsureMDrivenServerSynk(string dbidstr);

        string GetSpecificSyncBlockForDebug(string appslot, int id);

        void GetModelFromMaster(string appslot);

        void UseWindowsAuthentication();

        void UseFormsAuthentication();
    }


}
