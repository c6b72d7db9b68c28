using Eco.ServerSynch;
using Eco.Persistency.Serialization;
using Eco.Persistency.Storage;
using System.Data.Common;

namespace AppCompleteGenericCommon
{
    public enum DatabaseIdentity { Unknown, Admin, A0, A1, A2 }
}
