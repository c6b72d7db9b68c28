// Stand-in for the modelling framework: the model layer, its data-type dictionary and the model file reader, written from their callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Eco.ModelLayer;
using Eco.ObjectRepresentation;
using Eco.UmlRt;

namespace Eco.ModelLayer
{
    /// <summary>The data types a model may use, by name.</summary>
    public partial class TypeDictionary : Dictionary<string, Type>
    {
    }

    public partial class Class
    {
        internal TaggedValues TaggedValues = new TaggedValues();

        public string Name { get; internal set; }

        public bool GetTaggedValueBool(string tag)
        {
            ITaggedValue tv = TaggedValues.GetItemByTag(tag);
            return tv != null && string.Equals(tv.Value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public void SetTaggedValue(string tag, string value)
        {
            TaggedValues.Set(tag, value);
        }
    }
}

namespace Eco.Persistency.Serialization
{
    /// <summary>Reads &lt;DataType Name="String" Type="System.String"/&gt; elements into a TypeDictionary.</summary>
    public partial class TypeDictionaryReader
    {
        public void ReadXml(XmlDocument doc, TypeDictionary td)
        {
            foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("DataType"))
                td[e.GetAttribute("Name")] = Type.GetType(e.GetAttribute("Type"), true);
        }
    }
}

namespace ModlrExtendedModelLayer
{
    public partial class EcoModelLayerSpace_WithDiagrams
    {
        internal List<Class> Classes = new List<Class>();
        internal TypeDictionary TypeDictionary;

        public EcoModelLayerSpace_WithDiagrams(TypeDictionary td, object diagramSupport, object modelSupport)
        {
            TypeDictionary = td;
            Ocl = new ModelLayerOcl(this);
        }

        public bool Active { get; set; }

        public ModelLayerOcl Ocl { get; private set; }
    }

    /// <summary>No OCL engine: evaluates only "Class.allInstances", the extent of the model's classes.</summary>
    public partial class ModelLayerOcl
    {
        EcoModelLayerSpace_WithDiagrams _space;

        internal ModelLayerOcl(EcoModelLayerSpace_WithDiagrams space) { _space = space; }

        public IElement Evaluate(string expression)
        {
            if (!string.Equals(expression, "Class.allInstances", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The stand-in evaluates only Class.allInstances: " + expression);
            return new Variable(null) { AsObject = _space.Classes.ToList() };
        }
    }
}

namespace Eco.ObjectRepresentation
{
    public static partial class ObjectExtensions
    {
        public static IList<T> GetAsIList<T>(this IElement element)
        {
            return ((IEnumerable)element.AsObject).Cast<T>().ToList();
        }
    }
}

namespace Modlr.Logic
{
    /// <summary>
    /// Reads a model file: &lt;Model&gt;&lt;Class Name="Person"&gt;&lt;TaggedValue Tag="Eco.Versioned" Value="True"/&gt;&lt;Attribute Name="Name" Type="String"/&gt;&lt;/Class&gt;&lt;/Model&gt;.
    /// Each attribute type must be in the space's data-type dictionary.
    /// </summary>
    public static partial class ModlrFileHandler
    {
        public static void LoadModlrFile(ModlrExtendedModelLayer.EcoModelLayerSpace_WithDiagrams ems, Stream stream, bool silent)
        {
            foreach (XElement xc in XDocument.Load(stream).Root.Elements("Class"))
            {
                Class c = new Class() { Name = (string)xc.Attribute("Name") };
                foreach (XElement xt in xc.Elements("TaggedValue"))
                    c.SetTaggedValue((string)xt.Attribute("Tag"), (string)xt.Attribute("Value"));
                foreach (XElement xa in xc.Elements("Attribute"))
                    if (!ems.TypeDictionary.ContainsKey((string)xa.Attribute("Type")))
                        throw new Exception("Unknown data type " + (string)xa.Attribute("Type") + " of " + c.Name + "." + (string)xa.Attribute("Name"));
                ems.Classes.Add(c);
            }
        }
    }
}
