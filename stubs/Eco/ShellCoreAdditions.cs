// Stand-in for the modelling framework: the members of the core stand-ins that only the WPF shell (005) calls, written from their callers.
using System;
using System.Collections.Generic;
using Eco.Actions.Runtime;
using Eco.Handles;
using Eco.ObjectRepresentation;
using Eco.Subscription;
using Eco.UmlRt;

namespace Eco.ViewModel.Runtime
{
    public static partial class ViewModelDefinitionsInApplication
    {
        static Definitions DefinitionsFor(Type ecoSpaceType)
        {
            Definitions d;
            lock (DefinitionsByType)
                DefinitionsByType.TryGetValue(ecoSpaceType, out d);
            return d;
        }

        public static bool HasViewModel(string name, Type ecoSpaceType)
        {
            Definitions d = DefinitionsFor(ecoSpaceType);
            return d != null && name != null && d.ViewModelRTCreators.ContainsKey(name);
        }

        public static ActionsRuntime GetActionsRuntime(Type ecoSpaceType)
        {
            Definitions d = DefinitionsFor(ecoSpaceType);
            return d == null ? null : d.ActionsRTCreator.ActionsRuntime;
        }

        /// <summary>The XML definition of the named report, or null when there is none.</summary>
        public static string ReportXmlDefFromName(string reportName, Type ecoSpaceType)
        {
            Definitions d = DefinitionsFor(ecoSpaceType);
            string xml;
            return d != null && reportName != null && d.ReportDictionary.TryGetValue(reportName, out xml) ? xml : null;
        }

        /// <summary>A new runtime instance of the named view model in the EcoSpace, or null when the EcoSpace's type has none by that name.</summary>
        public static ViewModel CreateViewModel(string name, EcoSpace es)
        {
            return HasViewModel(name, es.GetType()) ? new ViewModel(name) { EcoSpace = es } : null;
        }
    }
}

namespace Eco.Actions.Runtime
{
    public partial class ActionsRTCreator
    {
        public ActionsRuntime ActionsRuntime { get; } = new ActionsRuntime();
    }
}

namespace Eco.UmlRt
{
    public partial interface IClass
    {
        bool ConformsTo(IClass other);
        Type AsStandardReflectionType();
    }

    public partial class EcoClass
    {
        /// <summary>The same class, or a subclass by the CLR types of generated code.</summary>
        public bool ConformsTo(IClass other)
        {
            EcoClass o = other as EcoClass;
            return ReferenceEquals(this, other) || (o != null && ObjectType != null && o.ObjectType != null && o.ObjectType.IsAssignableFrom(ObjectType));
        }

        public Type AsStandardReflectionType() { return ObjectType; }
    }

    public enum ErrorLevel { Error, Warning, Information }

    public static partial class EcoTaggedValues
    {
        public static readonly TaggedValueDefinition InitialZoom = new TaggedValueDefinition("Eco.InitialZoom");
        public static readonly TaggedValueDefinition ExecuteOnInitialShow = new TaggedValueDefinition("Eco.ExecuteOnInitialShow");
        public static readonly TaggedValueDefinition Presentation = new TaggedValueDefinition("Eco.Presentation");
        public static readonly TaggedValueDefinition HiliteGridColumn = new TaggedValueDefinition("Eco.HiliteGridColumn");
        public static readonly WECPOFDoubleClickActionDefinition WECPOFDoubleClickAction = new WECPOFDoubleClickActionDefinition("Eco.WECPOFDoubleClickAction");

        public enum WECPOFDoubleClickActionEnum { NONE, LOAD_EDITOR_FOR_CURRENT, LOAD_VIEWER_FOR_CURRENT }

        public class WECPOFDoubleClickActionDefinition : TaggedValueDefinition
        {
            public WECPOFDoubleClickActionDefinition(string tag) : base(tag) { }

            /// <summary>The tagged value read as the enum; NONE when absent or unknown.</summary>
            public WECPOFDoubleClickActionEnum GetValue(ITaggedValues taggedValues)
            {
                ITaggedValue tv = taggedValues == null ? null : taggedValues.GetItemByTag(Tag);
                WECPOFDoubleClickActionEnum v;
                return tv != null && Enum.TryParse(tv.Value, true, out v) ? v : WECPOFDoubleClickActionEnum.NONE;
            }
        }
    }
}

namespace Eco.ObjectRepresentation
{
    public partial interface IElement
    {
        bool IsReference { get; }
        void Assign(IElement value);
    }

    public partial interface IObjectList
    {
        IClass UmlClass { get; }
        event EventHandler ValueChanged;
    }

    public partial class ObjectList
    {
        public IClass UmlClass { get; set; }
        public event EventHandler ValueChanged;

        internal void AddAndNotify(IObject obj)
        {
            Add(obj);
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }
    }

    public partial class Variable
    {
        public bool IsReference { get { return UmlType is IClass; } }

        public void Assign(IElement value)
        {
            AsObject = value == null ? null : value.AsObject;
        }
    }

    public abstract partial class ModelObject
    {
        public bool IsReference { get { return true; } }

        public void Assign(IElement value)
        {
            throw new InvalidOperationException("An object is not assignable");
        }
    }
}

namespace Eco.Services
{
    public partial interface IDirtyListService
    {
        void Subscribe(ISubscriber subscriber);
    }

    public partial interface IExternalIdService
    {
        string IdForObject(IObject obj);
    }

}

namespace Eco.Handles
{
    internal partial class EcoSpaceServices
    {
        /// <summary>Each subscriber is told once, at the next change of the dirty list.</summary>
        public void Subscribe(ISubscriber subscriber) { _space.DirtyListSubscribers.Add(subscriber); }

        public string IdForObject(IObject obj)
        {
            ModelObject o = obj as ModelObject;
            return o == null ? null : o.Id.ToString();
        }
    }
}
