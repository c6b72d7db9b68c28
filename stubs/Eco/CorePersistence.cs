// Stand-in for the modelling framework: persistence mappers, their providers and the WCF client, written from their callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Eco.Handles;
using Eco.ObjectRepresentation;

namespace Eco.Persistence
{
    /// <summary>The saved state of one object: its id, its type and its persistent property values (references by id).</summary>
    internal class ObjectRecord
    {
        internal Guid Id;
        internal Type Type;
        internal Dictionary<string, object> Values = new Dictionary<string, object>();

        internal ObjectRecord(ModelObject o)
        {
            Id = o.Id;
            Type = o.GetType();
            foreach (System.Reflection.PropertyInfo p in ModelObject.PersistentProperties(Type))
            {
                object v = p.GetValue(o, null);
                Values[p.Name] = v is ModelObject ? (object)((ModelObject)v).Id : v is byte[] ? ((byte[])v).Clone() : v;
            }
        }

        internal void ApplyTo(ModelObject o, EcoSpace space)
        {
            foreach (System.Reflection.PropertyInfo p in ModelObject.PersistentProperties(Type))
            {
                object v;
                if (!Values.TryGetValue(p.Name, out v))
                    continue;
                if (typeof(ModelObject).IsAssignableFrom(p.PropertyType))
                    v = v == null ? null : space.FindObject((Guid)v);
                else if (v is byte[])
                    v = ((byte[])v).Clone();
                p.SetValue(o, v, null);
            }
        }
    }

    public abstract partial class PersistenceMapper
    {
        internal abstract void Update(List<ObjectRecord> records);
        internal abstract List<ObjectRecord> Fetch();
    }

    /// <summary>Shares the persistence mapper of the one instance of its provider type among all EcoSpaces that use it.</summary>
    public partial class PersistenceMapperSharer : PersistenceMapper
    {
        public Type MapperProviderType { get; set; }

        public string MapperProviderTypeName
        {
            get { return MapperProviderType == null ? null : MapperProviderType.AssemblyQualifiedName; }
            set { MapperProviderType = value == null ? null : Type.GetType(value, true); }
        }

        PersistenceMapper Shared { get { return PersistenceMapperProvider.GetInstance(MapperProviderType).PersistenceMapper; } }
        internal override void Update(List<ObjectRecord> records) { Shared.Update(records); }
        internal override List<ObjectRecord> Fetch() { return Shared.Fetch(); }
    }

    public abstract partial class PersistenceMapperProvider
    {
        static Dictionary<Type, PersistenceMapperProvider> _instances = new Dictionary<Type, PersistenceMapperProvider>();

        public PersistenceMapper PersistenceMapper { get; set; }
        public Type EcoSpaceType { get; set; }

        internal static PersistenceMapperProvider GetInstance(Type providerType)
        {
            lock (_instances)
            {
                PersistenceMapperProvider p;
                if (!_instances.TryGetValue(providerType, out p))
                    _instances.Add(providerType, p = (PersistenceMapperProvider)Activator.CreateInstance(providerType));
                return p;
            }
        }

        protected static T GetInstance<T>() where T : PersistenceMapperProvider
        {
            return (T)GetInstance(typeof(T));
        }
    }
}

namespace Eco.Wcf.Client
{
    using Eco.Persistence;

    public partial class WCFFactoryCreatedArgs : EventArgs
    {
        public ChannelFactory Factory { get; internal set; }
    }

    [ServiceContract]
    internal interface IPersistenceMapperWCF
    {
        [OperationContract]
        void Update();
    }

    /// <summary>
    /// Creates a real ChannelFactory for its Uri when it first connects (an https binding, or plain http for an
    /// endpoint configuration name ending in _nossl). The server is not rebuilt: what is saved through the client
    /// stays in memory per Uri, for every client of that Uri.
    /// </summary>
    public partial class PersistenceMapperWCFClient : PersistenceMapper
    {
        static Dictionary<string, Dictionary<Guid, ObjectRecord>> _server = new Dictionary<string, Dictionary<Guid, ObjectRecord>>();
        ChannelFactory _factory;

        public string Uri { get; set; }
        public string EndpointConfigurationName { get; set; }
        public event EventHandler<WCFFactoryCreatedArgs> WCFFactoryCreated;

        Dictionary<Guid, ObjectRecord> Connect()
        {
            if (_factory == null)
            {
                System.ServiceModel.Channels.Binding binding = EndpointConfigurationName != null && EndpointConfigurationName.EndsWith("_nossl")
                    ? new BasicHttpBinding() : (System.ServiceModel.Channels.Binding)new BasicHttpsBinding();
                _factory = new ChannelFactory<IPersistenceMapperWCF>(binding, new EndpointAddress(Uri));
                if (WCFFactoryCreated != null)
                    WCFFactoryCreated(this, new WCFFactoryCreatedArgs() { Factory = _factory });
            }
            lock (_server)
            {
                if (!_server.ContainsKey(Uri))
                    _server.Add(Uri, new Dictionary<Guid, ObjectRecord>());
                return _server[Uri];
            }
        }

        internal override void Update(List<ObjectRecord> records)
        {
            Dictionary<Guid, ObjectRecord> store = Connect();
            lock (store)
                foreach (ObjectRecord r in records)
                    store[r.Id] = r;
        }

        internal override List<ObjectRecord> Fetch()
        {
            Dictionary<Guid, ObjectRecord> store = Connect();
            lock (store)
                return store.Values.ToList();
        }
    }
}
