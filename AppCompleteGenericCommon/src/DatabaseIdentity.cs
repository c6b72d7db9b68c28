/*
 * Names the database slots that Common converts to and from strings.
 */
using Eco.Persistency.Serialization;
using System.Data.Common;

namespace AppCompleteGenericCommon
{
    /// <summary>
    /// Unknown comes back for any string other than admin, A0, A1 or A2.
    /// </summary>
    public enum DatabaseIdentity { Unknown, Admin, A0, A1, A2 }
}
