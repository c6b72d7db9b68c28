// Stand-in for the modelling framework: the view model runtime, its handles and its events, written from the callers in the WPF shell (005).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Eco.Actions.Runtime;
using Eco.Handles;
using Eco.ObjectRepresentation;
using Eco.Services;
using Eco.Subscription;
using Eco.UmlRt;

namespace Eco.Handles
{
    /// <summary>A handle's element list, made on demand; a subscriber hears once, the next time its content is replaced.</summary>
    public class ExpressionHandle
    {
        IList _list;
        readonly List<ISubscriber> _subscribers = new List<ISubscriber>();

        public void EnsureBindingList()
        {
            if (_list == null)
                _list = new System.Collections.ObjectModel.ObservableCollection<object>();
        }

        public IList GetList()
        {
            EnsureBindingList();
            return _list;
        }

        public void SubscribeToElement(ISubscriber subscriber)
        {
            _subscribers.Add(subscriber);
        }

        protected void SetContent(object element)
        {
            EnsureBindingList();
            _list.Clear();
            if (element != null)
                _list.Add(element);
            ISubscriber[] subscribers = _subscribers.ToArray();
            _subscribers.Clear();
            foreach (ISubscriber s in subscribers)
                s.Receive(this, EventArgs.Empty);
        }
    }

    /// <summary>The handle that holds a view model's root object; setting Element refills its list and tells its subscribers.</summary>
    public class ReferenceHandle : ExpressionHandle
    {
        IEcoObject _element;

        public bool AddDefaultProperties { get; set; } = true;

        public IEcoObject Element
        {
            get { return _element; }
            set { _element = value; SetContent(value); }
        }
    }
}

namespace Eco.ViewModel.Runtime
{
    /// <summary>A named view model: its classes by name, its variables, tagged values and handles. No renderer fills it.</summary>
    public class ViewModel
    {
        readonly Dictionary<string, IElement> _variables = new Dictionary<string, IElement>();

        public ViewModel(string name)
        {
            Name = name;
            RootViewModelClass = new ViewModelClass(this, name);
            AllViewModelClasses.Add(name, RootViewModelClass);
        }

        public string Name { get; private set; }
        public ViewModelClass RootViewModelClass { get; private set; }
        public Dictionary<string, ViewModelClass> AllViewModelClasses { get; } = new Dictionary<string, ViewModelClass>();
        public TaggedValues TaggedValues { get; } = new TaggedValues();
        public ReferenceHandle RootHandle { get; } = new ReferenceHandle();
        public ExpressionHandle ValidationHandle { get; } = new ExpressionHandle();
        public Guid InstanceIdentity { get; set; }
        public EcoSpace EcoSpace { get; set; }
        public int RowCount { get; set; }
        public int ColCount { get; set; }
        public int RowHeight { get; set; } = 20;
        public int ColWidth { get; set; } = 50;
        public string ViewModelModalOkEnableExpression { get; set; }
        public string ExternalExpressionForReadOnly { get; set; }
        public string NameOfModalOkEnableColumn { get { return "ModalOkEnable"; } }

        public event EventHandler<OnViewModelActionExecuteEventArgs> OnViewModelActionExecute;
        public event EventHandler<OnViewModelActionPopulateEventArgs> OnViewModelActionPopulate;
        public event EventHandler<EventArgs> OnSelfVMSearch;
        public event EventHandler<VariableChangedEventArgs> OnVariableChanged;

        public ViewModelColumn GetFirstSeekerAction()
        {
            return AllViewModelClasses.Values.SelectMany(c => c.Columns).FirstOrDefault(c => c.IsSeekAction());
        }

        public IElement GetOclVariableValueFromName(string name)
        {
            IElement e;
            return _variables.TryGetValue(name, out e) ? e : null;
        }

        public void SetOclVariableValueFromName(string name, IElement value)
        {
            _variables[name] = value;
            OnVariableChanged?.Invoke(this, new VariableChangedEventArgs());
        }

        public IExternalVariableList GetIExternalVariableList()
        {
            return new ViewModelVariableList(_variables.Select(kv => (IExternalVariable)new ViewModelVariable(kv.Key, kv.Value)).ToList());
        }

        /// <summary>Saves the objects made dirty in this view's context (its InstanceIdentity).</summary>
        public void SaveContextBasedOnInstanceIdentity()
        {
            EcoServiceHelper.GetPersistenceService(EcoSpace).UpdateDatabaseWithList(
                EcoServiceHelper.GetDirtyListForContextService(EcoSpace).GetContextDirtyList(InstanceIdentity));
        }

        /// <summary>No access groups are modelled here: every view model is enabled and visible.</summary>
        public bool EnableDueToAccessGroups(EcoSpace es) { return true; }
        public bool VisibleDueToAccessGroups(EcoSpace es, IObject root) { return true; }

        /// <summary>No OCL engine evaluates the constraints: none reports anything and none reads an element to subscribe to.</summary>
        public void UpdateErrorsFromConstraints(List<string> errors, List<string> warnings, List<string> info, ISubscriber subscriber)
        {
        }
    }

    class ViewModelVariable : IExternalVariable
    {
        public ViewModelVariable(string name, IElement element) { Name = name; Element = element; }
        public string Name { get; private set; }
        public IElement Element { get; private set; }
    }

    class ViewModelVariableList : List<IExternalVariable>, IExternalVariableList
    {
        public ViewModelVariableList(IEnumerable<IExternalVariable> vars) : base(vars) { }
    }

    public class ViewModelClass
    {
        public ViewModelClass(ViewModel viewModel, string name)
        {
            ViewModel = viewModel;
            Name = name;
            Identity = name;
            RootColumn = new ViewModelColumn(this, name);
        }

        public ViewModel ViewModel { get; private set; }
        public string Name { get; private set; }
        public string Identity { get; private set; }
        public IClass IClass { get; set; }
        public TaggedValues TaggedValues { get; } = new TaggedValues();
        public List<ViewModelColumn> Columns { get; } = new List<ViewModelColumn>();
        public ViewModelColumn RootColumn { get; private set; }
        public ExpressionHandle Handle { get; } = new ExpressionHandle();
        public bool UsedForSeekerColumns { get; set; }
        public bool AlwaysShowActions { get; set; }
        public bool DisplayAsGrid { get; set; }
        /// <summary>Set by the UI that shows the class: returns its current object.</summary>
        public Func<ViewModelClass, IElement> FunctionToFindCurrent { get; set; }
    }

    public class ViewModelColumn
    {
        public ViewModelColumn(ViewModelClass owner, string name)
        {
            ViewModelClass = owner;
            Name = name;
            PresentationString = name;
        }

        public ViewModelClass ViewModelClass { get; private set; }
        public ViewModel ViewModel { get { return ViewModelClass.ViewModel; } }
        public string Name { get; private set; }
        public string PresentationString { get; set; }
        public string Expression { get; set; } = "";
        public bool IsAction { get; set; }
        public AbstractActionRuntime Action { get; set; }
        public ViewModelColumn ColumnForPickList { get; set; }
        public ViewModelClass DetailAssociation { get; set; }
        public Dictionary<string, object> SpawnedArtifacts { get; } = new Dictionary<string, object>();

        public AbstractActionRuntime GetAbstractAction() { return Action; }

        public bool SeekAction { get; set; }

        public bool IsSeekAction() { return SeekAction; }
    }

    public class OnViewModelActionExecuteEventArgs : EventArgs
    {
        public ViewModelColumn ViewModelColumn;
        public bool ContinueWithStandardImplementation;
    }

    public class OnViewModelActionPopulateEventArgs : EventArgs
    {
        public bool ClearOldItems;
        public bool AddAutoFormAction;
    }

    public class VariableChangedEventArgs : EventArgs
    {
    }
}
