// Stand-in for the modelling framework: objects, elements, lists and variables, written from their callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Eco.Handles;
using Eco.UmlRt;

namespace Eco.ObjectRepresentation
{
    public partial interface IEcoServiceProvider
    {
        T GetEcoService<T>() where T : class;
    }

    public partial interface IElement
    {
        object AsObject { get; set; }
        IClassifier UmlType { get; }
    }

    public partial interface IEcoObject
    {
        IObject AsIObject();
    }

    public partial interface IObject : IElement, IEcoObject
    {
        IClass UmlClass { get; }
        string DefaultStringRepresentation { get; }
        bool Deleted { get; }
    }

    public partial interface IObjectList : IList<IObject>
    {
    }

    public interface IModifiableVariableList
    {
    }

    public partial interface IExternalVariable
    {
        string Name { get; }
        IElement Element { get; }
    }

    public partial interface IExternalVariableList : IEnumerable<IExternalVariable>
    {
    }

    public static partial class ObjectExtensions
    {
        public static bool IsNull(this IEcoObject o)
        {
            return o == null || o.AsIObject() == null || o.AsIObject().AsObject == null;
        }
    }

    public partial class ObjectList : List<IObject>, IObjectList
    {
        public ObjectList(IEnumerable<IObject> objects) : base(objects) { }
    }

    /// <summary>A value of a given type: the variables of the variable factory and the typed null references.</summary>
    public partial class Variable : IObject
    {
        public Variable(IClassifier type) { UmlType = type; }
        public object AsObject { get; set; }
        public IClassifier UmlType { get; private set; }
        public IClass UmlClass { get { return UmlType as IClass; } }
        public string DefaultStringRepresentation { get { return AsObject == null ? "" : AsObject.ToString(); } }
        public bool Deleted { get { return false; } }
        public IObject AsIObject() { return this; }
    }

    /// <summary>
    /// Base of the classes of a code-generated model: each instance lives in the extent of its EcoSpace,
    /// becomes dirty when a property changes, and is saved and loaded through its public read/write properties.
    /// </summary>
    public abstract partial class ModelObject : IObject
    {
        internal EcoSpace Space;
        internal Guid Id = Guid.NewGuid();

        protected ModelObject(IEcoServiceProvider serviceProvider)
        {
            Space = (EcoSpace)serviceProvider;
            Space.AddToExtent(this);
            Space.New.Add(this);
            Space.MarkDirty(this);
        }

        protected void MarkDirty()
        {
            if (Space != null)
                Space.MarkDirty(this);
        }

        public object AsObject
        {
            get { return this; }
            set { throw new InvalidOperationException("An object is not assignable"); }
        }

        public IClassifier UmlType { get { return UmlClass; } }
        public IClass UmlClass { get { return ((EcoTypeSystem)Space.TypeSystem).ClassFor(GetType()); } }
        public string DefaultStringRepresentation { get { return ToString(); } }
        /// <summary>No object is deleted here: the stand-in has no delete.</summary>
        public bool Deleted { get { return false; } }
        public IObject AsIObject() { return this; }

        internal static IEnumerable<System.Reflection.PropertyInfo> PersistentProperties(Type t)
        {
            return t.GetProperties().Where(p => p.CanRead && p.CanWrite && p.DeclaringType != typeof(ModelObject) && p.GetIndexParameters().Length == 0);
        }
    }
}
