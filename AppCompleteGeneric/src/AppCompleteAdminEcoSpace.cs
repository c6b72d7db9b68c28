/*
 * Keeps a process-wide pool of admin EcoSpaces whose persistence goes through PMPForAdmin, along
 * with static helpers that the pool shares. Borrow hands out a free instance, or builds and
 * activates a new one, moves it from the free list to the taken list and refreshes it.
 * BorrowedReturn puts it back unless it is more than ten minutes old, in which case
 * BorrowedReturnAndDestruct deactivates and disposes it. Credentials from SetUserCredentials, or
 * else a password generated once per process, sit in static fields for the WCF client to read. The
 * type system service and the build date are computed on first use and then reused.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Security.Cryptography;
using Eco.Handles;
using Eco.Ocl;
using Eco.Persistence;
using Eco.Services;
using Eco.UmlCodeAttributes;
using Eco.ObjectRepresentation;

namespace AppCompleteGeneric
{
    [EcoSpace,
     UmlTaggedValue("Eco.InitializeNullableStringsToNull", "true"),
     UmlTaggedValue("Eco.GenerateMultiplicityConstraints", "true")]
    public class AppCompleteAdminEcoSpace : DefaultEcoSpace, IAppCompleteCommonEcoSpace
    {
        /// <summary>
        /// Shared by every instance; GetTypeSystemService fills it on first use.
        /// </summary>
        static ITypeSystemService _typeSystemProvider;
        /// <summary>
        /// Set in the constructor; BorrowedReturn uses it to retire instances older than ten
        /// minutes.
        /// </summary>
        DateTime _creationTime;

        static string _theLocalPWD = null;

        /// <summary>
        /// Serves only as the lock object for creating the local password.
        /// </summary>
        static List<object> _locksemaphor = new List<object>();
        /// <summary>
        /// _borrowFree is also the lock that guards both pool lists, so an instance is never in
        /// both at once.
        /// </summary>
        static List<AppCompleteAdminEcoSpace> _borrowFree = new List<AppCompleteAdminEcoSpace>();
        static List<AppCompleteAdminEcoSpace> _borrowTaken = new List<AppCompleteAdminEcoSpace>();


        static string _buildDate = "";

        // The package from which this EcoSpace includes classes.
        protected AppCompleteGenericPackage IncludeEcoPackage_AppCompleteGeneric_AppCompleteGenericPackage;
        protected Eco.Web.AspProviders.EcoAspProviderPackage IncludeEcoPackage_Eco_Web_AspProviders_EcoAspProviderPackage;

        // The persistence mapper sharer, used to share the persistence of entire Eco component packages between various EcoSpaces.
        private PersistenceMapperSharer persistenceMapperSharer1;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AppCompleteAdminEcoSpace()
            : base()
        {
            // InitializeComponent must run first, because it creates persistenceMapperSharer1,
            // which the next lines use.
            InitializeComponent();
            // The Eco PersistenceMapper this EcoSpace uses. The PersistenceMapperSharer provides
            // a shared PersistenceMapper for all EcoSpaces that use the same component.
            this.PersistenceMapper = persistenceMapperSharer1;

            // Specify the persistence mapper provider to use. This step is mandatory in 
            // order to be able to query the database for objects.
            persistenceMapperSharer1.MapperProviderType = typeof(PMPForAdmin);

            // Captured once, so GetTheUsedUrl can report the URL this instance was built with next
            // to the current one.
            _theActuallyUsedServerUrl = AppCompleteGenericCommon.Common.GetServerUrl();


            EcoServiceProvider.RegisterEcoService<Eco.Cache.ICache>(FrontsidePolicy.Cache);

            _creationTime = DateTime.Now;
        }


        string _theActuallyUsedServerUrl;

        /// <summary>
        /// Lets validation code replace the shared mapper on this one instance.
        /// </summary>
        public void SetPMapperForValidation(PersistenceMapper pmapper)
        {
            this.PersistenceMapper = pmapper;
        }

        /// <summary>
        /// Thread-safe lazy creation: the first caller builds the value under the lock, and later
        /// callers get the same string until the process restarts.
        /// </summary>
        static public string GetTheLocalGeneratedPWD()
        {
            lock (_locksemaphor)
            {
                if (_theLocalPWD == null)
                {
                    byte[] randomBytes = new byte[4];
                    using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                        rng.GetBytes(randomBytes);
                    // Masking with Int32.MaxValue clears the sign bit, so the appended number is
                    // between 0 and 2147483647 and never shows a minus sign.
                    _theLocalPWD = "RandomizeThisOnStartAndKeepUntilRestart" 
                        + (BitConverter.ToInt32(randomBytes, 0) & Int32.MaxValue);
                }
            }

            return _theLocalPWD;
        }



        /// <summary>
        /// The values are static, so they apply to every WCF factory created after this call;
        /// PMPForAdmin reads them when a factory is built.
        /// </summary>
        static public void SetUserCredentials(string user, string pwd)
        {
            _user = user;
            _pwd = pwd;
            Eco.Ocl.Support.EcoEnvironment.OverrideCurrentUserAndDomainSetting(user, "");
        }

        static internal string _user;
        static internal string _pwd;

        static public ITypeSystemService GetTypeSystemService()
        {
            if (_typeSystemProvider == null)
            {
                // Double-checked locking: the outer test skips the lock once the service exists,
                // and the inner test stops two waiting threads from both building it.
                lock (typeof(AppCompleteAdminEcoSpace))
                {
                    if (_typeSystemProvider == null)
                        _typeSystemProvider = AppCompleteAdminEcoSpace.MakeTypeService(typeof(AppCompleteAdminEcoSpace));
                }
            }
            return _typeSystemProvider;
        }

        protected override ITypeSystemService GetTypeSystemProvider()
        {
            return GetTypeSystemService();
        }

        /// <summary>
        /// Saves every dirty object in one call, and does nothing if persistence or the dirty list
        /// is not set up.
        /// </summary>
        public void UpdateDatabase()
        {
            if (Persistence != null && DirtyList != null)
            {
                Persistence.UpdateDatabaseWithList(DirtyList.AllDirtyObjects());
            }
        }

        public void Refresh()
        {
            EcoServiceHelper.GetEcoService<Eco.Services.IPersistenceService>(this).Refresh(true);
        }

        /// <summary>
        /// Creating a new instance adds it to the free list first, so the lines after the if handle
        /// new and reused instances the same way.
        /// </summary>
        static public AppCompleteAdminEcoSpace Borrow()
        {
            AppCompleteAdminEcoSpace theESToRet;
            lock (_borrowFree)
            {
                if (_borrowFree.Count == 0)
                {
                    theESToRet = new AppCompleteAdminEcoSpace();
                    theESToRet.Active = true;
                    _borrowFree.Add(theESToRet);
                }
                theESToRet = _borrowFree[0];
                _borrowFree.RemoveAt(0);
                _borrowTaken.Add(theESToRet);
            }
            // Refreshing reloads state that a reused instance may hold from an earlier borrower.
            if (theESToRet.Active)
                theESToRet.Refresh();

            return theESToRet;
        }

        static public void BorrowedReturn(AppCompleteAdminEcoSpace es)
        {
            DateTime now = DateTime.Now;

            TimeSpan diff = now.Subtract(es._creationTime);

            // The age is measured from construction, not from the last borrow, so even an instance
            // in constant use is replaced once it is over ten minutes old.
            if (diff.TotalMinutes > 10)
            {
                AppCompleteGenericCommon.Common.CentralLogging("AdminEcoSpace destroyed due to age condition (10 minutes)");
                BorrowedReturnAndDestruct(es);
                return;
            }


            lock (_borrowFree)
            {
                _borrowTaken.Remove(es);
                _borrowFree.Add(es);
            }
        }

        /// <summary>
        /// Removes the instance from the taken list, then shuts it down; AllowDeactivateDirty lets
        /// it deactivate with unsaved changes, and exceptions during shutdown are swallowed.
        /// </summary>
        static public void BorrowedReturnAndDestruct(AppCompleteAdminEcoSpace es)
        {
            lock (_borrowFree)
            {
                _borrowTaken.Remove(es);
            }
            try 
            {
                es.AllowDeactivateDirty = true;
                es.Active = false;
                es.Dispose();
            }
            catch
            { }
        }

        /// <summary>
        /// theFullUri is rebuilt from the current server URL on each call, while
        /// theActuallyUsedServerUrl is the value captured at construction.
        /// </summary>
        public void GetTheUsedUrl(out string theFullUri, out string theActuallyUsedServerUrl)
        {
            theActuallyUsedServerUrl = _theActuallyUsedServerUrl;

            theFullUri = AppCompleteGenericCommon.Common.GetServerUrl() 
                + "admin/AppCompleteGenericPMPWCF.svc";
        }


        /// <summary>
        /// Holding the lock across the loop is allowed because C# locks are re-entrant for the same
        /// thread, so Borrow and BorrowedReturnAndDestruct can take it again; each free instance is
        /// borrowed, and so refreshed, before it is destroyed.
        /// </summary>
        static public void DestructAllFree()
        {
            AppCompleteAdminEcoSpace ecs;
            lock (_borrowFree)
            {
                while (_borrowFree.Count > 0)
                {
                    ecs = Borrow();
                    BorrowedReturnAndDestruct(ecs);
                }
            }
        }

        /// <summary>
        /// Turns the assembly version into a timestamp, computed on the first call and then cached
        /// in _buildDate.
        /// </summary>
        static public String BuildDate()
        {
            if (_buildDate == "")
            {
                System.Version version = typeof(AppCompleteAdminEcoSpace).Assembly.GetName().Version;
                // Build counts days from the 2000 base date and Revision counts two-second steps;
                // for example, Build 100 and Revision 21600 give 100 days plus 43200 seconds, so
                // the time part reads 12:00.
                DateTime date = new DateTime(2000, 1, 1).Add(
                    new TimeSpan(TimeSpan.TicksPerDay * version.Build + // days since 1 January 2000
                                 TimeSpan.TicksPerSecond * 2 * version.Revision)); // seconds since midnight, (multiply by 2 to get original)
                _buildDate = date.ToString("yyyyMMdd HH:mm");
            }
            return _buildDate;
        }

        /// <summary>
        /// Disposes of the EcoSpace.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Active = false;
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for the designer support
        /// </summary>
        private void InitializeComponent()
        {
            // Create instances of persistence mapper sharers. These ensure that the persistence mapper is
            // shared among all ecospaces that use a model from the same component. 
            this.persistenceMapperSharer1 = new Eco.Persistence.PersistenceMapperSharer();
            // 
            // persistenceMapperSharer1
            // 
            this.persistenceMapperSharer1.MapperProviderTypeName = null;
            // Set the persistence mapper of this EcoSpace to the persistence mapper provided by the sharer.
            this.PersistenceMapper = this.persistenceMapperSharer1;

        }
        #endregion



        /// <summary>
        /// Stays null unless designer code assigns it, which is why Dispose checks it first.
        /// </summary>
        private System.ComponentModel.Container components = null;
    }

}
