// Stand-in for the modelling framework: the EcoSpace, which holds its objects, their dirty state and its services, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Eco.Cache;
using Eco.ObjectRepresentation;
using Eco.Persistence;
using Eco.Services;
using Eco.UmlRt;

namespace Eco.Handles
{
    public abstract partial class EcoSpace : IEcoServiceProvider, ITypeSystemService, IDisposable
    {
        static List<Type> _registeredTypes = new List<Type>();
        internal List<IObject> Extent = new List<IObject>();
        internal List<ModelObject> Dirty = new List<ModelObject>();
        internal HashSet<ModelObject> New = new HashSet<ModelObject>();
        internal Dictionary<Guid, ObjectList> ContextDirty = new Dictionary<Guid, ObjectList>();
        internal Guid? CurrentContext;
        internal List<Subscription.ISubscriber> DirtyListSubscribers = new List<Subscription.ISubscriber>();
        internal Dictionary<string, ObjectList> LoadedByClass = new Dictionary<string, ObjectList>();
        bool _loading;
        bool _active;

        protected EcoSpace()
        {
            EcoSpaceServices services = new EcoSpaceServices(this);
            FrontsidePolicy = new FrontsidePolicy() { Cache = services };
            RegisterEcoService<IPersistenceService>(services);
            RegisterEcoService<IDirtyListService>(services);
            RegisterEcoService<IDirtyListForContextService>(services);
            RegisterEcoService<IExtentService>(services);
            RegisterEcoService<IStateService>(services);
            RegisterEcoService<IExternalIdService>(services);
            RegisterEcoService<IExternalVariableService>(services);
            RegisterEcoService<IVariableFactoryService>(new Services.Impl.VariableFactoryServiceImpl(null));
            RegisterEcoService<IAsyncSupportService>(new AsyncSupportService());
            RegisterEcoService<ITypeSystemService>(this);
            RegisterEcoService<IBusinessDeleteService>(new BusinessDeleteService());
        }

        public static void RegisterEcoSpaceType(Type ecoSpaceType)
        {
            lock (_registeredTypes)
                _registeredTypes.Add(ecoSpaceType);
        }

        /// <summary>The type system of the classes in the packages that the EcoSpace type includes (its IncludeEcoPackage_ fields).</summary>
        protected static ITypeSystemService MakeTypeService(Type ecoSpaceType)
        {
            IEnumerable<Type> packages = ecoSpaceType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Where(f => f.Name.StartsWith("IncludeEcoPackage_")).Select(f => f.FieldType);
            IEnumerable<EcoClass> classes = packages.SelectMany(p => p.Assembly.GetTypes()
                .Where(t => t.Namespace == p.Namespace && t.IsSubclassOf(typeof(ModelObject)) && !t.IsAbstract))
                .Select(t => new EcoClass(t.Name, t));
            return new TypeSystemService(new EcoTypeSystem(classes));
        }

        protected abstract ITypeSystemService GetTypeSystemProvider();

        public virtual IEcoTypeSystem TypeSystem { get { return ((ITypeSystemService)this).TypeSystem; } }
        IEcoTypeSystem ITypeSystemService.TypeSystem { get { return GetTypeSystemProvider().TypeSystem; } }
        IEcoServiceProvider ITypeSystemService.StaticEcoServices { get { return GetTypeSystemProvider().StaticEcoServices; } }

        public Framework.EcoServiceProvider EcoServiceProvider { get; } = new Framework.EcoServiceProvider();
        public Framework.EcoServiceProvider GetServiceProvider() { return EcoServiceProvider; }
        public void RegisterEcoService<T>(T service) { EcoServiceProvider.RegisterEcoService<T>(service); }
        public T GetEcoService<T>() where T : class { return EcoServiceProvider.GetEcoService<T>(); }

        public FrontsidePolicy FrontsidePolicy { get; private set; }
        public PersistenceMapper PersistenceMapper { get; set; }
        public IPersistenceService Persistence { get { return GetEcoService<IPersistenceService>(); } }
        public IDirtyListService DirtyList { get { return GetEcoService<IDirtyListService>(); } }
        public IVariableFactoryService VariableFactory { get { return GetEcoService<IVariableFactoryService>(); } }
        public bool AllowDeactivateDirty { get; set; }

        /// <summary>Deactivating unloads every object; with dirty objects that is refused unless AllowDeactivateDirty is set.</summary>
        public bool Active
        {
            get { return _active; }
            set
            {
                if (!value && _active)
                {
                    if (Dirty.Count > 0 && !AllowDeactivateDirty)
                        throw new InvalidOperationException("Cannot deactivate an EcoSpace with dirty objects");
                    Extent.Clear();
                    LoadedByClass.Clear();
                    Dirty.Clear();
                    New.Clear();
                    ContextDirty.Clear();
                }
                _active = value;
            }
        }

        internal void MarkDirty(ModelObject o)
        {
            if (_loading)
                return;
            if (!Dirty.Contains(o))
                Dirty.Add(o);
            if (CurrentContext.HasValue && !ContextDirty[CurrentContext.Value].Contains(o))
                ContextDirty[CurrentContext.Value].Add(o);
            NotifyDirtyListSubscribers();
        }

        internal void MarkClean(ModelObject o)
        {
            Dirty.Remove(o);
            New.Remove(o);
            foreach (ObjectList l in ContextDirty.Values)
                l.Remove(o);
            NotifyDirtyListSubscribers();
        }

        void NotifyDirtyListSubscribers()
        {
            Subscription.ISubscriber[] subscribers = DirtyListSubscribers.ToArray();
            DirtyListSubscribers.Clear();
            foreach (Subscription.ISubscriber s in subscribers)
                s.Receive(this, EventArgs.Empty);
        }

        /// <summary>Adds the object to the extent and to the live list of loaded instances of its class.</summary>
        internal void AddToExtent(ModelObject o)
        {
            Extent.Add(o);
            ObjectList loaded;
            if (o.UmlClass != null && LoadedByClass.TryGetValue(o.UmlClass.Name, out loaded))
                loaded.AddAndNotify(o);
        }

        internal void Save(IEnumerable<ModelObject> objects)
        {
            List<ModelObject> list = objects.ToList();
            PersistenceMapper.Update(list.Select(o => new ObjectRecord(o)).ToList());
            foreach (ModelObject o in list)
                MarkClean(o);
        }

        /// <summary>Loads every saved object: existing ones that are not dirty get the saved values, others are added.</summary>
        internal void Load(Guid? only)
        {
            if (PersistenceMapper == null)
                return;
            List<ObjectRecord> records = PersistenceMapper.Fetch().Where(r => only == null || r.Id == only).ToList();
            Dictionary<ObjectRecord, ModelObject> loaded = new Dictionary<ObjectRecord, ModelObject>();
            foreach (ObjectRecord r in records)
            {
                ModelObject o = FindObject(r.Id);
                if (o == null)
                {
                    o = (ModelObject)FormatterServices.GetUninitializedObject(r.Type);
                    o.Space = this;
                    o.Id = r.Id;
                    AddToExtent(o);
                }
                else if (only == null && Dirty.Contains(o))
                    continue;
                loaded.Add(r, o);
            }
            _loading = true;
            try
            {
                foreach (KeyValuePair<ObjectRecord, ModelObject> kv in loaded)
                    kv.Key.ApplyTo(kv.Value, this);
            }
            finally
            {
                _loading = false;
            }
        }

        internal ModelObject FindObject(Guid id)
        {
            return Extent.OfType<ModelObject>().FirstOrDefault(o => o.Id == id);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            AllowDeactivateDirty = true;
            Active = false;
        }
    }

    public abstract partial class DefaultEcoSpace : EcoSpace
    {
    }

    public partial class FrontsidePolicy
    {
        public ICache Cache { get; internal set; }
    }

    /// <summary>The state-keeping services of one EcoSpace.</summary>
    internal partial class EcoSpaceServices : ICache, IPersistenceService, IDirtyListService, IDirtyListForContextService, IExtentService,
        IStateService, IExternalIdService, IExternalVariableService
    {
        EcoSpace _space;
        internal List<IExternalVariable> ExternalVariables = new List<IExternalVariable>();

        internal EcoSpaceServices(EcoSpace space) { _space = space; }

        public void UpdateDatabaseWithList(IObjectList list) { _space.Save(list.OfType<ModelObject>()); }
        public void Refresh(bool blocking) { _space.Load(null); }

        public void DiscardChanges(IEcoObject obj)
        {
            ModelObject o = (ModelObject)obj.AsIObject();
            bool isNew = _space.New.Contains(o);
            _space.MarkClean(o);
            if (isNew)
                _space.Extent.Remove(o);
            else
                _space.Load(o.Id);
        }

        public IObjectList AllDirtyObjects() { return new ObjectList(_space.Dirty); }

        public void EnterContext(Guid context)
        {
            if (!_space.ContextDirty.ContainsKey(context))
                _space.ContextDirty.Add(context, new ObjectList(new IObject[0]));
            _space.CurrentContext = context;
        }

        public IObjectList GetContextDirtyList(Guid context)
        {
            ObjectList l;
            return _space.ContextDirty.TryGetValue(context, out l) ? l : null;
        }

        public IEnumerable<T> AllInstances<T>() where T : class { return _space.Extent.OfType<T>().ToList(); }

        /// <summary>A live list: objects of the class that join the extent later are added to it.</summary>
        public IObjectList AllLoadedInstances(string className)
        {
            ObjectList l;
            if (!_space.LoadedByClass.TryGetValue(className, out l))
                _space.LoadedByClass.Add(className, l = new ObjectList(_space.Extent.Where(o => o.UmlClass != null && o.UmlClass.Name == className)));
            return l;
        }

        public bool IsNew(IObject obj) { return _space.New.Contains(obj as ModelObject); }

        public IObject ObjectForId(string externalId)
        {
            Guid id;
            return Guid.TryParse(externalId, out id) ? _space.FindObject(id) : null;
        }

        public IExternalVariable GetExternalVariable(string name) { return ExternalVariables.FirstOrDefault(v => v.Name == name); }
    }
}
