// Stand-in for the modelling framework: the services of an EcoSpace and their registry, written from their callers.
using System;
using System.Collections.Generic;
using Eco.ObjectRepresentation;
using Eco.UmlRt;

namespace Eco.Services
{
    public partial interface ITypeSystemService
    {
        IEcoTypeSystem TypeSystem { get; }
        IEcoServiceProvider StaticEcoServices { get; }
    }

    public partial interface IPersistenceService
    {
        void UpdateDatabaseWithList(IObjectList list);
        void Refresh(bool blocking);
        void DiscardChanges(IEcoObject obj);
    }

    public partial interface IDirtyListService
    {
        IObjectList AllDirtyObjects();
    }

    public partial interface IDirtyListForContextService
    {
        void EnterContext(Guid context);
        IObjectList GetContextDirtyList(Guid context);
    }

    public partial interface IExtentService
    {
        IEnumerable<T> AllInstances<T>() where T : class;
        IObjectList AllLoadedInstances(string className);
    }

    public partial interface IStateService
    {
        bool IsNew(IObject obj);
    }

    public partial interface IExternalIdService
    {
        IObject ObjectForId(string externalId);
    }

    public partial interface IExternalVariableService
    {
        IExternalVariable GetExternalVariable(string name);
    }

    public partial interface IVariableFactoryService
    {
        IElement CreateVariable(IClassifier type);
        IObject CreateTypedNullReference(IClass type);
    }

    public partial interface IAsyncSupportService
    {
        void PerformTaskNowIfInAsyncThread(Action task);
        void PerformTaskAsync(Action task);
        void DispatchTaskToMainThread(Action task);
        void DispatchTaskToMainThread(Action task, bool wait);
        void TurnOffAsyncHandling();
        List<Action> AsyncTasksTodo { get; }
        List<Exception> AsyncExceptions { get; }
        event EventHandler AsyncQueueHasFormedEvent;
        event EventHandler AsyncQueueDissolvedEvent;
        event EventHandler AsyncExceptionsEvent;
    }

    public interface IExternalLateBoundService
    {
        IElement Execute(IClassifier classifier, IObject theobject, IMethod method, IModifiableVariableList variableList);
    }

    public interface IOclTypeService { }
    public interface IOclPsTypeService { }
    public interface IOclPsService : IOclPsTypeService { }
    public interface IActionLanguageTypeService { }
    public interface IActionLanguageService : IActionLanguageTypeService { }

    public static partial class EcoServiceHelper
    {
        public static T GetEcoService<T>(this IEcoServiceProvider sp) where T : class { return sp.GetEcoService<T>(); }
        public static IPersistenceService GetPersistenceService(this IEcoServiceProvider sp) { return sp.GetEcoService<IPersistenceService>(); }
        public static IDirtyListService GetDirtyListService(this IEcoServiceProvider sp) { return sp.GetEcoService<IDirtyListService>(); }
        public static IDirtyListForContextService GetDirtyListForContextService(this IEcoServiceProvider sp) { return sp.GetEcoService<IDirtyListForContextService>(); }
        public static IExtentService GetExtentService(this IEcoServiceProvider sp) { return sp.GetEcoService<IExtentService>(); }
        public static IStateService GetStateService(this IEcoServiceProvider sp) { return sp.GetEcoService<IStateService>(); }
        public static IExternalIdService GetExternalIdService(this IEcoServiceProvider sp) { return sp.GetEcoService<IExternalIdService>(); }
        public static IExternalVariableService GetExternalVariableService(this IEcoServiceProvider sp) { return sp.GetEcoService<IExternalVariableService>(); }
        public static IVariableFactoryService GetVariableFactoryService(this IEcoServiceProvider sp) { return sp.GetEcoService<IVariableFactoryService>(); }
        public static IAsyncSupportService GetAsyncSupportService(this IEcoServiceProvider sp) { return sp.GetEcoService<IAsyncSupportService>(); }
    }

    /// <summary>No threads: every task runs at once on the caller's thread; a failing PerformTaskAsync task is kept in AsyncExceptions.</summary>
    internal partial class AsyncSupportService : IAsyncSupportService
    {
        public void PerformTaskNowIfInAsyncThread(Action task) { task(); }
        public void DispatchTaskToMainThread(Action task) { task(); }
        public void DispatchTaskToMainThread(Action task, bool wait) { task(); }

        public void PerformTaskAsync(Action task)
        {
            try
            {
                task();
            }
            catch (Exception e)
            {
                AsyncExceptions.Add(e);
                if (AsyncExceptionsEvent != null)
                    AsyncExceptionsEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>Tasks never wait in a queue here, so there is no handling to turn off.</summary>
        public void TurnOffAsyncHandling() { }

        public List<Action> AsyncTasksTodo { get; } = new List<Action>();
        public List<Exception> AsyncExceptions { get; } = new List<Exception>();
        public event EventHandler AsyncQueueHasFormedEvent;
        public event EventHandler AsyncQueueDissolvedEvent;
        public event EventHandler AsyncExceptionsEvent;
    }

    internal class TypeSystemService : ITypeSystemService
    {
        public TypeSystemService(IEcoTypeSystem ets)
        {
            TypeSystem = ets;
            Framework.EcoServiceProvider sp = new Framework.EcoServiceProvider();
            sp.RegisterEcoService<ITypeSystemService>(this);
            StaticEcoServices = sp;
        }
        public IEcoTypeSystem TypeSystem { get; private set; }
        public IEcoServiceProvider StaticEcoServices { get; private set; }
    }
}

namespace Eco.Framework
{
    public partial class EcoServiceProvider : IEcoServiceProvider
    {
        Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public void RegisterEcoService<T>(T service)
        {
            _services[typeof(T)] = service;
        }

        public T GetEcoService<T>() where T : class
        {
            object s;
            _services.TryGetValue(typeof(T), out s);
            return s as T;
        }
    }
}

namespace Eco.Cache
{
    public interface ICache { }
}
