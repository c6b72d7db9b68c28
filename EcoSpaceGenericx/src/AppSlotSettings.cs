/*
 * Keeps one mutable settings object per database identity in a process-wide dictionary. Each
 * object is created on first request and then returned on every later request, so all callers
 * asking for the same identity share one instance and see each other's changes.
 */
using System;
using System.Collections.Generic;
using AppCompleteGeneric;
using AppCompleteGenericCommon;

namespace EcoSpaceGenericx
{
    public class AppSlotSettings
    {
        /// <summary>
        /// Registry shared across threads. Both the lookup and the insert go through
        /// GetAppSlotSettings, which locks on this dictionary itself.
        /// </summary>
        private static Dictionary<AppCompleteGenericCommon.DatabaseIdentity, AppSlotSettings> _appSlotSettings =
            new Dictionary<AppCompleteGenericCommon.DatabaseIdentity, AppSlotSettings>();

        public bool IsInitiated = false;
        public ServerMode ServerMode;
        public string Connstr = AppCompleteGenericCommon.Common.GetConnectionStringToBuildInCE();
        public ConnectionType Conntype = ConnectionType.ModeHTTPS;
        public int? MasterQueueLengthInDays;
        public string MasterWhenSlaveURL;
        public string MasterWhenSlavePWD;
        public string MasterWhenSlaveUser;
        public string MasterWhenSlaveAppSlot;
        public DatabaseIdentity DBId;
        public bool VersioningCompatible;
        public int? LatestCountUnmergedInSlave;
        public DateTime? LatestTimeMergeInSlave;
        public DateTime? LatestTimeSeenInSlave;
        public DateTime? SlaveMergedToTime;

        
	
        

        /// <summary>
        /// Get-or-create under the dictionary's monitor. The TryGetValue and the Add sit inside one
        /// lock, so two threads asking for a new identity cannot both insert it. A new instance has
        /// DBId set and every other field at its declared default.
        /// </summary>
        public static AppSlotSettings GetAppSlotSettings(DatabaseIdentity dbid)
        {
            AppSlotSettings a;
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(_appSlotSettings, ref lockTaken);
                if (!_appSlotSettings.TryGetValue(dbid, out a))
                {
                    a = new AppSlotSettings();
                    a.DBId = dbid;
                    _appSlotSettings.Add(dbid, a);

                }
                return a;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(_appSlotSettings);

            }






        }


        public string ModelIdBeforeHistoryTransformation { get; set; }
    }
}
