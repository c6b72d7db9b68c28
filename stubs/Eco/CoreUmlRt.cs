// Stand-in for the modelling framework: the runtime type system, its classes and tagged values, written from their callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eco.UmlRt
{
    public partial interface IClassifier
    {
        string Name { get; }
    }

    public partial interface IClass : IClassifier
    {
    }

    public partial interface IMethod
    {
        IClassifier ReturnType { get; }
    }

    public partial interface IEcoTypeSystem
    {
    }

    public partial interface ITaggedValue
    {
        string Tag { get; }
        string Value { get; }
    }

    public partial interface ITaggedValues
    {
        ITaggedValue GetItemByTag(string tag);
    }

    public partial class TaggedValue : ITaggedValue
    {
        public string Tag { get; set; }
        public string Value { get; set; }
    }

    public partial class TaggedValues : List<TaggedValue>, ITaggedValues
    {
        public ITaggedValue GetItemByTag(string tag)
        {
            return this.FirstOrDefault(t => t.Tag == tag);
        }

        internal void Set(string tag, string value)
        {
            TaggedValue tv = this.FirstOrDefault(t => t.Tag == tag);
            if (tv == null)
                Add(tv = new TaggedValue() { Tag = tag });
            tv.Value = value;
        }
    }

    public partial class TaggedValueDefinition
    {
        public TaggedValueDefinition(string tag) { Tag = tag; }
        public string Tag { get; private set; }
    }

    public static partial class EcoTaggedValues
    {
        public static readonly TaggedValueDefinition Versioned = new TaggedValueDefinition("Eco.Versioned");
    }

    /// <summary>A class of the type system: a name and, for generated code, its CLR type.</summary>
    public partial class EcoClass : IClass
    {
        public EcoClass(string name, Type objectType)
        {
            Name = name;
            ObjectType = objectType;
        }
        public string Name { get; private set; }
        public Type ObjectType { get; private set; }
    }

    public partial class EcoTypeSystem : IEcoTypeSystem
    {
        public EcoTypeSystem(IEnumerable<EcoClass> classes) { Classes = classes.ToList(); }
        public List<EcoClass> Classes { get; private set; }

        internal IClass ClassFor(Type t)
        {
            return Classes.FirstOrDefault(c => c.ObjectType == t);
        }
    }
}

namespace Eco.UmlCodeAttributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class EcoSpaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class UmlTaggedValueAttribute : Attribute
    {
        public UmlTaggedValueAttribute(string tag, string value) { Tag = tag; Value = value; }
        public string Tag { get; private set; }
        public string Value { get; private set; }
    }
}
