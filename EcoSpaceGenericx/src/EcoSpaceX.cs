/*
 * Turns a model file supplied as bytes into running object spaces, each compiled type system
 * cached per slot string and checksum. GetModelLayerForACApplicationVersion loads the model,
 * marking classes versioned in history mode. A type system and its service are cached per slot
 * string together with the checksum they were built from. Borrow hands out a pooled space whose
 * creation checksum matches, or builds and initialises a new one. ReturnEcoSpace deactivates a
 * space, pools it again and disposes free spaces of the same type built for another checksum. The
 * three subclasses fix the slot string and register the cached service in their own provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eco.ObjectRepresentation;
using Eco.UmlRt;
using RunningModel;
using Eco.Services;
using Eco.Persistence;
using Eco.Handles;
using AppCompleteGeneric;
using AppCompleteGenericCommon;
using Eco.Actions.Runtime;
using Eco.ViewModel.Runtime;
using Eco.ModelLayer;
using ModlrExtendedModelLayer;
using Modlr.Logic;
using Modlr.Logic.NoUI;
using System.IO;
using MDriven.Net.Http;
using System.Threading;
using Eco.ViewModel;
using System.Security.Cryptography;
using Common = AppCompleteGenericCommon.Common;

namespace EcoSpaceGenericx
{

    /// <summary>
    /// Base class for our actual EcoSpaces
    /// </summary>
    public abstract partial class RunningModelEcoSpaceBase : PrototypeEcoSpace, IAppCompleteCommonEcoSpace, IExternalLateBoundService
    {
        /// <summary>
        /// Definitions passed in by the creator and handed on to
        /// ViewModelDefinitionsInApplication.ExternalInit when Init runs.
        /// </summary>
        Dictionary<string, ViewModelRTCreator> _viewModelRTCreators;
        ActionsRTCreator _actionsrtcreator;
        /// <summary>
        /// These three dictionaries are keyed by slot string and are meant to agree entry for
        /// entry. Every access, including to the other two, locks on _etsDict.
        /// </summary>
        protected static Dictionary<string, IEcoTypeSystem> _etsDict =
            new Dictionary<string, IEcoTypeSystem>();
        protected static Dictionary<string, string> _etsDictCreationChecksum =
            new Dictionary<string, string>();
        protected static Dictionary<string, ITypeSystemService> _typeSystemProviderDict =
            new Dictionary<string, ITypeSystemService>();
        Dictionary<string, string> _reportDictionary;
        /// <summary>
        /// Pool of inactive spaces that Borrow can reuse. Both pool lists are guarded by locking
        /// this list.
        /// </summary>
        private static List<RunningModelEcoSpaceBase> _freeEcoSpaceX = new List<RunningModelEcoSpaceBase>();

        /// <summary>
        /// Spaces currently handed out. Borrow adds to this list and ReturnEcoSpace moves entries
        /// back to the free list.
        /// </summary>
        private static List<RunningModelEcoSpaceBase> _takenEcoSpaceX = new List<RunningModelEcoSpaceBase>();

        public RunningModelEcoSpaceBase(IEcoTypeSystem ets, Dictionary<string, ViewModelRTCreator> viewModelRTCreators, ActionsRTCreator actionsrtcreator, Dictionary<string, string> reportdictionary)
            : base(ets)
        {
            _viewModelRTCreators = viewModelRTCreators;
            _actionsrtcreator = actionsrtcreator;
            _reportDictionary = reportdictionary;
            // Registers the frontside cache service on this space's own provider as soon as the
            // base space exists.
            EcoServiceProvider.RegisterEcoService<Eco.Cache.ICache>(FrontsidePolicy.Cache);
        }

        public void SetPMapperForValidation(PersistenceMapper pmapper)
        {
            PersistenceMapper = pmapper;
        }



        public override Eco.UmlRt.IEcoTypeSystem TypeSystem
        {
            get { return ((ITypeSystemService)this).TypeSystem; }
        }

        /// <summary>
        /// Routes the base class's provider lookup to the subclass, which resolves its slot's
        /// shared service through GetTypeSystemServiceTypeString.
        /// </summary>
        protected override ITypeSystemService GetTypeSystemProvider()
        {
            return GetTypeSystemServiceForThisInstance();
        }

        /// <summary>
        /// Runs once per type before any instance is created, so the UI separator and REST logic
        /// are installed before the first Init.
        /// </summary>
        static RunningModelEcoSpaceBase()
        {

            UISeparator.InstallImplementation(new UISeparatorImp());
            MDrivenRestLogic.Install();

        }


        public void Init()
        {
            //One init at a time on same type - otherwise context-handling will fail if called at the same time
            bool lockTaken = false;
            Type lt = this.GetType();
            try
            {
                // Locking on the concrete Type serialises Init per subclass, while spaces of
                // different subclasses can still initialise concurrently.
                Monitor.Enter(lt, ref lockTaken);

                ViewModelDefinitionsInApplication.ExternalInit(this.GetType(), this, _viewModelRTCreators, _actionsrtcreator, _reportDictionary);

            }
            finally
            {
                if (lockTaken) Monitor.Exit(lt);
            }
            // Registered after the lock is released, so late-bound method calls on this space
            // resolve to Execute below.
            RegisterEcoService<IExternalLateBoundService>(this);

        }


        public void UpdateDatabase()
        {
            // Does nothing when persistence is not configured or there is no dirty list.
            if (Persistence != null && DirtyList != null)
            {
                Persistence.UpdateDatabaseWithList(DirtyList.AllDirtyObjects());
            }
        }

        public void Refresh()
        {
            EcoServiceHelper.GetEcoService<IPersistenceService>(this).Refresh(true);
        }
        /// <summary>
        /// Loads the model file bytes into a fresh model-layer space and returns it active. The
        /// temp directory is created only when a path is given. History mode adds the versioned tag
        /// to every class before the model layer is returned. Success and failure are both logged
        /// with the byte length, and failures are rethrown.
        /// </summary>
        public static ModlrExtendedModelLayer.EcoModelLayerSpace_WithDiagrams GetModelLayerForACApplicationVersion(byte[] modlrfile, string pathForTempAss, ServerMode servermode)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(modlrfile))
                {
                    Eco.ModelLayer.TypeDictionary td = AppCompleteGenericCommon.Common.LoadTypeDictionary();
                    var emsloc = new ModlrExtendedModelLayer.EcoModelLayerSpace_WithDiagrams(td, null, null);
                    emsloc.Active = true;
                    if (!string.IsNullOrEmpty(pathForTempAss))
                        Directory.CreateDirectory(pathForTempAss);
                    Modlr.Logic.ModlrFileHandler.LoadModlrFile(emsloc, ms, true);

                    //turn into history model - versioned classes
                    if (servermode == ServerMode.ModeAHistory)
                        TurnEMSIntoHistoryModel(emsloc);
                    Common.CentralLogging("CRCZIPLEN"
                        + " " + "GetModelLayerForACApplicationVersion"
                        + ": " + pathForTempAss + " modlrfilebytearraylength:" + modlrfile.Length.ToString());

                    return emsloc;
                }
            }
            catch (Exception ex)
            {
                Common.CentralLogging("CRCZIPLEN"
                    + " " + "GetModelLayerForACApplicationVersion"
                    + ": " + pathForTempAss + " modlrfilebytearraylength:" + modlrfile.Length.ToString(), ex);
                throw ex;
            }

        }

        public string CreationChecksum { get; private set; }

        protected void SetCreationChecksum(string checksumstring)
        {
            CreationChecksum = checksumstring;
        }

        /// <summary>
        /// Returns a cached pair only if the checksum stored for the slot equals the one asked for.
        /// Example: "A1" cached with checksum X and a request for Y gives ets and tss both null,
        /// which makes the caller rebuild. A slot with no entry also yields nulls.
        /// </summary>
        protected static void LookupETSandTSS(string typestring, string checksumstring, out IEcoTypeSystem ets, out ITypeSystemService tss)
        {
            string shouldhavechecksumstring;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_etsDict, ref lockTaken);
                _etsDict.TryGetValue(typestring, out ets);
                _etsDictCreationChecksum.TryGetValue(typestring, out shouldhavechecksumstring);
                if (shouldhavechecksumstring != checksumstring)
                {
                    ets = null;
                    tss = null;
                    return;
                }
                _typeSystemProviderDict.TryGetValue(typestring, out tss);

            }
            finally
            {
                if (lockTaken) Monitor.Exit(_etsDict);
            }

        }

        /// <summary>
        /// Replaces all three entries for a slot together under one lock. The three dictionaries
        /// are written only here, so after the Remove step the three Add calls cannot meet an
        /// existing key.
        /// </summary>
        private static void UpdateETSandTSS(string typestring, string checksumstring, IEcoTypeSystem ets, ITypeSystemService tss)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_etsDict, ref lockTaken);
                if (_etsDict.ContainsKey(typestring))
                {
                    _etsDict.Remove(typestring);
                    _typeSystemProviderDict.Remove(typestring);
                    _etsDictCreationChecksum.Remove(typestring);
                }


                _etsDict.Add(typestring, ets);
                _typeSystemProviderDict.Add(typestring, tss);
                _etsDictCreationChecksum.Add(typestring, checksumstring);


            }
            finally
            {
                if (lockTaken) Monitor.Exit(_etsDict);
            }


        }

        /// <summary>
        /// Leaves the cache alone when the slot already holds a type system with this checksum.
        /// Otherwise it stores the given type system wrapped in a new TypeSystemServiceImpl, or
        /// builds one from the admin data when none is given. The subclass constructors then read
        /// _typeSystemProviderDict directly and rely on this step having stored an entry.
        /// </summary>
        protected static void EnsureTypeSystemProvider(string typestring, string checksumstring, IEcoTypeSystem ets)
        {
            IEcoTypeSystem ets2;
            ITypeSystemService tss;
            LookupETSandTSS(typestring, checksumstring, out ets2, out tss);
            if (ets2 == null)
            {
                if (ets != null)
                    UpdateETSandTSS(typestring, checksumstring, ets, new TypeSystemServiceImpl(typestring, ets));
                else
                    ets2 = EnsureETSandTSSForAX(typestring, out tss);
            }
        }
        /// <summary>
        /// Reverse lookup by reference comparison over the cache. Returns an empty string when the
        /// type system is not cached.
        /// </summary>
        public static string GetTypestringFromTypeSystem(IEcoTypeSystem ts)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_etsDict, ref lockTaken);
                foreach (var de in _etsDict)
                {
                    if (de.Value == ts)
                        return de.Key;
                }
                return "";
            }
            finally
            {
                if (lockTaken) Monitor.Exit(_etsDict);
            }
        }

        /// <summary>
        /// Unlike LookupETSandTSS, this ignores checksums. On a miss it builds the entry while
        /// still holding _etsDict. Monitor locks are re-entrant, so the nested lock calls on the
        /// same thread do not block. It throws when no type system can be built.
        /// </summary>
        protected static Eco.Services.ITypeSystemService GetTypeSystemServiceTypeString(string typestring)
        {
            ITypeSystemService tss = null;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_etsDict, ref lockTaken);

                if (!_typeSystemProviderDict.TryGetValue(typestring, out tss))
                {
                    IEcoTypeSystem ets = EnsureETSandTSSForAX(typestring, out tss);
                    if (ets == null)
                        throw new Exception("Cannot get a TypeSystem for slot " + typestring
                            + " Is it started?, Version set?");
                }
                return tss;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(_etsDict);
            }
        }


        /// <summary>
        /// Borrowing a EcoSpace VM is costly and HW intensive - so we borrow an instance from the "free" pool or create one and add to the "taken" pool
        /// </summary>
        
        public static RunningModelEcoSpaceBase Borrow(string appchecksum, byte[] modlrfile, DatabaseIdentity databaseIdentity)
        {
            RunningModelEcoSpaceBase rm = null;

            bool lockTaken = false;
            try
            {
                // Takes the first free space built from the same checksum. Returning inside the
                // foreach right after Remove ends the enumeration before the modified list is read
                // again.
                Monitor.Enter(_freeEcoSpaceX, ref lockTaken);

                foreach (RunningModelEcoSpaceBase x in _freeEcoSpaceX)
                {
                    if (x.CreationChecksum == appchecksum)
                    {
                        rm = x;
                        _freeEcoSpaceX.Remove(x);
                        _takenEcoSpaceX.Add(x);
                        rm.Active = true;
                        return x;
                    }
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(_freeEcoSpaceX);
            }

            //OK- we cannot borrow - create a new one:
            string pathForTempAss = AppCompleteGenericCommon.Common.DirectoryForTempAss();

            ServerMode servermode = AppSlotSettings.GetAppSlotSettings(databaseIdentity).ServerMode;

            var ml = GetModelLayerForACApplicationVersion(modlrfile, pathForTempAss, servermode);
            StringBuilder errors = new StringBuilder();
            bool haserrors = false;

            // The database identity is turned into the slot string that the subclass and the
            // type-system cache use.
            rm = PrototypeRunGetNewRunningModelEcoSpace_Typed(appchecksum, ml,   pathForTempAss,  errors, ref haserrors, Common.GetDBIdentityString(databaseIdentity));

            // Runs the serialised per-type Init first, then the application-level view-model
            // initialisation, before the space is published as taken.
            rm.Init();
            ViewModelDefinitionsInApplication.Init(rm);

            bool lt2 = false;
            try
            {
                Monitor.Enter(_freeEcoSpaceX, ref lt2);
                // These counters change only here and are sampled before the new space is added to
                // the taken list.
                FreeEcoSpaceCount = _freeEcoSpaceX.Count;
                TakenEcoSpaceCount = _takenEcoSpaceX.Count;

                _takenEcoSpaceX.Add(rm);
                rm.Active = true;
                return rm;

            }
            finally
            {
                if (lt2) Monitor.Exit(_freeEcoSpaceX);
            }





        }

        public static int FreeEcoSpaceCount { get; private set; }

        public static int TakenEcoSpaceCount { get; private set; }


        /// <summary>
        /// Stores process-wide credentials that the WCF factory handler below applies to every
        /// client factory.
        /// </summary>
        public static void SetUserCredentials(string user, string pwd)
        {
            _user = user;
            _pwd = pwd;
        }


        static string _user;
        static string _pwd;


        static void pmapper_WCFFactoryCreated(object sender, Eco.Wcf.Client.WCFFactoryCreatedArgs e)
        {


            var cred = e.Factory.Endpoint.Behaviors.Find<System.ServiceModel.Description.ClientCredentials>();
            // With no user set, the fixed user name "local" is used together with the locally
            // generated password from the admin space.
            if (string.IsNullOrEmpty(_user))
            {
                cred.UserName.UserName = "local";
                cred.UserName.Password = AppCompleteAdminEcoSpace.GetTheLocalGeneratedPWD();
            }
            else
            {
                cred.UserName.UserName = _user;
                cred.UserName.Password = _pwd;
            }
        }

        /// <summary>
        /// Finding a suitable TSS to attach to this EcoSpace instance
        /// </summary>
        /// <returns></returns>
        protected abstract Eco.Services.ITypeSystemService GetTypeSystemServiceForThisInstance();

        public static void ReturnEcoSpace(RunningModelEcoSpaceBase ecoSpaceX)
        {
            if (ecoSpaceX == null)
                return;

            bool lockTaken = false;
            try
            {
                Monitor.Enter(_freeEcoSpaceX, ref lockTaken);
                // AllowDeactivateDirty is set before Active is switched off, so deactivating does
                // not stop on unsaved objects. Async handling is then turned off before the space
                // is pooled.
                ecoSpaceX.AllowDeactivateDirty = true;

                ecoSpaceX.Active = false;
                ecoSpaceX.GetAsyncSupportService().TurnOffAsyncHandling();


                _takenEcoSpaceX.Remove(ecoSpaceX);
                _freeEcoSpaceX.Add(ecoSpaceX);
                // Runs while the pool lock is still held, so no Borrow can take a space that is
                // being disposed.
                DeleteUnusedFreeEcoSpacesOfSameTypeWithWrongChecksum(ecoSpaceX.GetType(), ecoSpaceX.CreationChecksum);


            }
            finally
            {
                if (lockTaken) Monitor.Exit(_freeEcoSpaceX);
            }



        }

        /// <summary>
        /// Iterates over a ToArray copy so entries can be removed during the loop. Example:
        /// returning an A1 space with checksum C2 disposes free A1 spaces built with C1, but leaves
        /// A0 spaces and A1 spaces with C2.
        /// </summary>
        private static void DeleteUnusedFreeEcoSpacesOfSameTypeWithWrongChecksum(Type esTypeToCheck, String checksumToKeep)
        {
            foreach (RunningModelEcoSpaceBase candidate in _freeEcoSpaceX.ToArray())
            {
                if (candidate.GetType() == esTypeToCheck && candidate.CreationChecksum != checksumToKeep)
                {
                    _freeEcoSpaceX.Remove(candidate);
                    Common.CentralLogging("Disposing unused ECOSpace with checksum " + candidate.CreationChecksum.ToString() + " of type " + esTypeToCheck.Name);
                    candidate.Dispose();
                }

            }

        }

        public static Type GetTypeFromDBId(DatabaseIdentity dbid)
        {
            // Only the three running-model identities map to a type; any other value, Admin
            // included, gives null.
            switch (dbid)
            {
                case DatabaseIdentity.A0:
                    return typeof(RunningModelEcoSpace_A0);
                case DatabaseIdentity.A1:
                    return typeof(RunningModelEcoSpace_A1);
                case DatabaseIdentity.A2:
                    return typeof(RunningModelEcoSpace_A2);
                default:
                    return null;
            }


        }

        /// <summary>
        /// Reverse of GetTypeFromDBId, which also maps the admin space to Admin, and throws for any
        /// other type.
        /// </summary>
        public static DatabaseIdentity GetDBIdFromType(Type ecoSpaceType)
        {
            if (ecoSpaceType == typeof(RunningModelEcoSpace_A0))
                return DatabaseIdentity.A0;
            if (ecoSpaceType == typeof(RunningModelEcoSpace_A1))
                return DatabaseIdentity.A1;
            if (ecoSpaceType == typeof(RunningModelEcoSpace_A2))
                return DatabaseIdentity.A2;
            if (ecoSpaceType == typeof(AppCompleteGeneric.AppCompleteAdminEcoSpace))
                return DatabaseIdentity.Admin;
            throw new Exception("GetDBIdFromType " + ecoSpaceType.Name);
        }



        //This is a test of an interface that is Late Bound - Dynamically implemented at runtime
        public Eco.ObjectRepresentation.IElement Execute(IClassifier classifier, IObject theobject, IMethod method, IModifiableVariableList variableList)
        {
            // For a method with a return type, it returns a new variable of that type holding
            // null; for a method without one, it returns null.
            if (method.ReturnType != null)
            {
                var ret = this.VariableFactory.CreateVariable(method.ReturnType);
                ret.AsObject = null;
                return ret;
            }
            else
                return null;
        }


        public static void TurnEMSIntoHistoryModel(EcoModelLayerSpace_WithDiagrams ems)
        {
            // Every class in the model that does not already carry the versioned tag gets it set
            // to "True", and each change is logged.
            var res = ems.Ocl.Evaluate("Class.allinstances").GetAsIList<Class>();
            foreach (var cls in res)
            {
                if (!cls.GetTaggedValueBool(Eco.UmlRt.EcoTaggedValues.Versioned.Tag))
                {
                    cls.SetTaggedValue(Eco.UmlRt.EcoTaggedValues.Versioned.Tag, "True");
                    Common.CentralLogging("VERSIONED SET ON " + cls.Name);
                }

            }
        }

        public static IEcoTypeSystem EnsureETSandTSSForAX(
            string dbidentity,
            out ITypeSystemService tss)

        {
            IEcoTypeSystem ets = null;
            tss = null;
            // A temporary admin space is used to read the application records and is always
            // disposed in the finally block, even when it still holds changes.
            AppCompleteAdminEcoSpace acadminspace = new AppCompleteAdminEcoSpace();
            try
            {
                acadminspace.Active = true;
                acadminspace.Refresh();
                ACApplication.EnsureApp(acadminspace, Common.GetDatabaseIdFromString(dbidentity));
                var acapps = acadminspace.GetEcoService<IExtentService>().AllInstances<ACApplication>();

                string pathForTempAss = Common.DirectoryForTempAss();


                // Takes the first application record whose identity string equals the slot string;
                // the record is created by EnsureApp above when needed.
                var acapp = acapps.Where(x => x.DatabaseIdentity == dbidentity).First();



                // A type system is built only for a started application with a current version;
                // otherwise null is returned and nothing is cached.
                if (acapp != null && acapp.State == ACApplication.Eco_StateMachineConsts.Started.Name && acapp.CurrentVersion != null)
                {

                    var ml = GetModelLayerForACApplicationVersion(acapp.CurrentVersion.ModlrFile, pathForTempAss, acapp.ServerMode);
                    StringBuilder errors = new StringBuilder();
                    bool haserrors = false;

                    // The cache is checked against the current version's checksum after the model
                    // has been loaded. A hit returns the cached type system without compiling.
                    LookupETSandTSS(dbidentity, acapp.GetCurrentCheckSumstring(), out ets, out tss);
                    if (ets != null)
                        return ets;

                    ets = Eco.Modlr.ModelEditor.Logic.ModlrRunStuff.PrototypeRunGetNewEcoTypeSystem(ml, pathForTempAss, errors, ref haserrors, out tss);
                    // On compile errors it returns null without updating the cache, so a later
                    // call tries again.
                    if (haserrors) return null;
                    UpdateETSandTSS(dbidentity, acapp.GetCurrentCheckSumstring(), ets, tss);

                }
                return ets;
            }
            finally
            {
                acadminspace.AllowDeactivateDirty = true;
                acadminspace.Dispose();
            }

        }


        public static RunningModelEcoSpaceBase PrototypeRunGetNewRunningModelEcoSpace_Typed(string checksumstring, EcoModelLayerSpace_WithDiagrams ems, string pathForTempAss, StringBuilder errors, ref bool haserrors, string typestring)
        {
            List<string> pending;
            // Convenience overload that discards the list filled into the out parameter.
            return PrototypeRunGetNewRunningModelEcoSpace_Typed(checksumstring, ems, pathForTempAss, errors, ref haserrors, typestring, out pending);
        }

    }


    /// <summary>
    /// Gives a bare type system its own service provider holding OCL, OCL persistence, action
    /// language and variable factory services, with the impl itself registered as the type-system
    /// service. Every space of a slot that shares it also shares this one set of services.
    /// </summary>
    public class TypeSystemServiceImpl : ITypeSystemService
    {
        private string _dbIdentifier;
        private IEcoTypeSystem _ets;
        Eco.Ocl.Impl.OclServiceImpl m_StaticOclService;
        private Eco.Framework.EcoServiceProvider m_ServiceProvider = new Eco.Framework.EcoServiceProvider();

        public TypeSystemServiceImpl(string dbIdentifier, IEcoTypeSystem ets)
        {
            _dbIdentifier = dbIdentifier;
            _ets = ets;
            // All the expression services are built over one OclSupport that points at the private
            // provider, so they resolve each other through it.
            var r = new Eco.Ocl.Impl.OclSupport(_ets);
            r.ServiceProvider = m_ServiceProvider;
            m_StaticOclService = new Eco.Ocl.Impl.OclServiceImpl(r);

            IOclPsService oclPs = new Eco.Ocl.Impl.OclPsServiceImpl(r);
            IActionLanguageService actionLanguageService = new Eco.Ocl.Impl.ActionServiceImpl(r);
            Eco.Services.Impl.VariableFactoryServiceImpl variableFactory = new Eco.Services.Impl.VariableFactoryServiceImpl(_ets);
            variableFactory.ServiceProvider = m_ServiceProvider;



            m_ServiceProvider.RegisterEcoService<ITypeSystemService>(this);
            m_ServiceProvider.RegisterEcoService<IOclTypeService>(m_StaticOclService);
            m_ServiceProvider.RegisterEcoService<IOclPsTypeService>(oclPs);
            m_ServiceProvider.RegisterEcoService<IActionLanguageTypeService>(actionLanguageService);
            m_ServiceProvider.RegisterEcoService<IVariableFactoryService>(variableFactory);
        }

        /// <summary>
        /// Returns the service provider for the type system. This service provider mainly provides access to the basic Eco Services when using plain classes.
        /// </summary>
        /// <remarks>
        /// If you want to use Eco Services for your classes, you can get the service provider from an EcoSpace object - <see cref="Eco.Handles.EcoSpace.EcoServiceProvider"/>.
        /// </remarks>
        public Eco.ObjectRepresentation.IEcoServiceProvider StaticEcoServices
        {
            get { return m_ServiceProvider; }
        }

        public IEcoTypeSystem TypeSystem
        {
            get { return _ets; }
        }
    }


    public class RunningModelEcoSpace_A0 : RunningModelEcoSpaceBase
    {

        /// <summary>
        /// Records the checksum, makes sure the "A0" cache entry matches it, and then registers the
        /// shared cached service for "A0", not a per-instance one.
        /// </summary>
        public RunningModelEcoSpace_A0(IEcoTypeSystem ets, Dictionary<string, ViewModelRTCreator> viewModelRTCreators, ActionsRTCreator actionsrtcreator, Dictionary<string, string> reportdictionary, string checksumstring)
            : base(ets, viewModelRTCreators, actionsrtcreator, reportdictionary)
        {
            SetCreationChecksum(checksumstring);

            EnsureTypeSystemProvider("A0", checksumstring, ets);
            this.GetServiceProvider().RegisterEcoService<ITypeSystemService>(_typeSystemProviderDict["A0"]);


        }


        public static ITypeSystemService GetTypeSystemService()
        {
            return GetTypeSystemServiceTypeString("A0");
        }


        protected override ITypeSystemService GetTypeSystemServiceForThisInstance()
        {
            return GetTypeSystemService();
        }


    }

    /// <summary>
    /// Same pattern as the A0 space, bound to slot string "A1".
    /// </summary>
    public class RunningModelEcoSpace_A1 : RunningModelEcoSpaceBase
    {

        public RunningModelEcoSpace_A1(IEcoTypeSystem ets, Dictionary<string, ViewModelRTCreator> viewModelRTCreators, ActionsRTCreator actionsrtcreator, Dictionary<string, string> reportdictionary, string checksumstring)
            : base(ets, viewModelRTCreators, actionsrtcreator, reportdictionary)
        {
            SetCreationChecksum(checksumstring);

            EnsureTypeSystemProvider("A1", checksumstring, ets);
            this.GetServiceProvider().RegisterEcoService<ITypeSystemService>(_typeSystemProviderDict["A1"]);



        }


        public static ITypeSystemService GetTypeSystemService()
        {
            return GetTypeSystemServiceTypeString("A1");
        }


        protected override ITypeSystemService GetTypeSystemServiceForThisInstance()
        {
            return GetTypeSystemService();
        }


    }

    /// <summary>
    /// Same pattern as the A0 space, bound to slot string "A2".
    /// </summary>
    public class RunningModelEcoSpace_A2 : RunningModelEcoSpaceBase
    {

        public RunningModelEcoSpace_A2(IEcoTypeSystem ets, Dictionary<string, ViewModelRTCreator> viewModelRTCreators, ActionsRTCreator actionsrtcreator, Dictionary<string, string> reportdictionary, string checksumstring)
            : base(ets, viewModelRTCreators, actionsrtcreator, reportdictionary)
        {
            SetCreationChecksum(checksumstring);
            EnsureTypeSystemProvider("A2", checksumstring, ets);
            this.GetServiceProvider().RegisterEcoService<ITypeSystemService>(_typeSystemProviderDict["A2"]);

        }


        public static ITypeSystemService GetTypeSystemService()
        {
            return GetTypeSystemServiceTypeString("A2");
        }


        protected override ITypeSystemService GetTypeSystemServiceForThisInstance()
        {
            return GetTypeSystemService();
        }


    }
}
