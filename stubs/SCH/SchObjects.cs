// Stand-in for the host SDK's schematic objects (SCH): containers, iterators, libraries, components,
// parameters, implementations and their helpers; a .SchLib is kept in the stand-in's own XML:
// <SchLib><Component LibReference Description Comment Designator><Parameter Name Value/></Component></SchLib>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SCH
{
    public interface ISch_BasicContainer
    {
        void AddSchObject(ISch_BasicContainer schObject);
        ISch_Iterator SchIterator_Create();
        void SchIterator_Destroy(ref ISch_Iterator iterator);
    }

    public interface ISch_Iterator
    {
        void SetState_IterationDepth(TIterationDepth depth);
        void AddFilter_ObjectSet(TObjectSet objectSet);
        ISch_BasicContainer FirstSchObject();
        ISch_BasicContainer NextSchObject();
    }

    public interface ISch_Document : ISch_BasicContainer
    {
    }

    public interface ISch_Lib : ISch_Document
    {
        void LoadFromFile(string filePath);
        void SaveToFile(string filePath);
    }

    public interface ISch_Parameter : ISch_BasicContainer
    {
        string GetState_Name();
        void SetState_Name(string name);
        string GetState_Text();
        void SetState_Text(string text);
        void SetState_ParamType(TParameterType paramType);
        void SetState_ReadOnlyState(TParameter_ReadOnlyState state);
    }

    public interface ISch_ModelDatafileLink
    {
        string GetState_Location();
    }

    public interface ISch_Implementation : ISch_BasicContainer
    {
        string GetState_ModelName();
        void SetState_ModelName(string name);
        void SetState_ModelType(string modelType);
        void SetState_IsCurrent(bool isCurrent);
        string GetState_MapAsString();
        void SetState_MapAsString(string map);
        void AddDataFileLink(string entityName, string location, string fileKind);
        int GetState_DatafileLinkCount();
        ISch_ModelDatafileLink GetState_SchDatafileLink(int index);
    }

    public interface ISch_Component : ISch_BasicContainer
    {
        string GetState_LibReference();
        void SetState_LibReference(string libReference);
        string GetState_ComponentDescription();
        void SetState_ComponentDescription(string description);
        ISch_Parameter GetState_SchDesignator();
        ISch_Implementation AddSchImplementation();
        void AddPart();
        void DeletePart(int index);
    }

    public abstract class SchObject : ISch_BasicContainer
    {
        internal readonly List<SchObject> Children = new List<SchObject>();

        internal abstract TObjectId ObjectId { get; }

        public void AddSchObject(ISch_BasicContainer schObject)
        {
            if (schObject is SchObject child && !Children.Contains(child))
            {
                Children.Add(child);
            }
        }

        public ISch_Iterator SchIterator_Create() => new SchIterator(this);

        public void SchIterator_Destroy(ref ISch_Iterator iterator)
        {
            iterator = null;
        }
    }

    public class SchIterator : ISch_Iterator
    {
        private readonly SchObject container;
        private TObjectSet filter;
        private List<SchObject> items = new List<SchObject>();
        private int index;

        public SchIterator(SchObject container)
        {
            this.container = container;
        }

        public void SetState_IterationDepth(TIterationDepth depth)
        {
        }

        public void AddFilter_ObjectSet(TObjectSet objectSet)
        {
            filter = objectSet;
        }

        public ISch_BasicContainer FirstSchObject()
        {
            items = container.Children.Where(o => filter == null || filter.Contains(o.ObjectId)).ToList();
            index = 0;
            return NextSchObject();
        }

        public ISch_BasicContainer NextSchObject() => index < items.Count ? items[index++] : null;
    }

    public class SchParameter : SchObject, ISch_Parameter
    {
        private string name = "";
        private string text = "";

        internal override TObjectId ObjectId => TObjectId.eParameter;
        public TParameterType ParamType { get; private set; }
        public TParameter_ReadOnlyState ReadOnlyState { get; private set; }

        public string GetState_Name() => name;
        public void SetState_Name(string name) => this.name = name ?? "";
        public string GetState_Text() => text;
        public void SetState_Text(string text) => this.text = text ?? "";
        public void SetState_ParamType(TParameterType paramType) => ParamType = paramType;
        public void SetState_ReadOnlyState(TParameter_ReadOnlyState state) => ReadOnlyState = state;
    }

    public class SchModelDatafileLink : ISch_ModelDatafileLink
    {
        public SchModelDatafileLink(string entityName, string location, string fileKind)
        {
            EntityName = entityName;
            Location = location;
            FileKind = fileKind;
        }

        public string EntityName { get; }
        public string Location { get; }
        public string FileKind { get; }

        public string GetState_Location() => Location;
    }

    public class SchImplementation : SchObject, ISch_Implementation
    {
        private readonly List<SchModelDatafileLink> links = new List<SchModelDatafileLink>();
        private string modelName = "";
        private string mapAsString = "";

        internal override TObjectId ObjectId => TObjectId.eImplementation;
        public string ModelType { get; private set; } = "";
        public bool IsCurrent { get; private set; }

        public string GetState_ModelName() => modelName;
        public void SetState_ModelName(string name) => modelName = name ?? "";
        public void SetState_ModelType(string modelType) => ModelType = modelType ?? "";
        public void SetState_IsCurrent(bool isCurrent) => IsCurrent = isCurrent;
        public string GetState_MapAsString() => mapAsString;
        public void SetState_MapAsString(string map) => mapAsString = map ?? "";
        public void AddDataFileLink(string entityName, string location, string fileKind) => links.Add(new SchModelDatafileLink(entityName, location, fileKind));
        public int GetState_DatafileLinkCount() => links.Count;
        public ISch_ModelDatafileLink GetState_SchDatafileLink(int index) => links[index];
    }

    public class SchComponent : SchObject, ISch_Component
    {
        private string libReference = "";
        private string description = "";

        internal override TObjectId ObjectId => TObjectId.eSchComponent;
        internal SchParameter Comment { get; } = NewParameter("Comment", "*");
        internal SchParameter Designator { get; } = NewParameter("Designator", "U?");
        public int PartCount { get; private set; } = 1;

        public string GetState_LibReference() => libReference;
        public void SetState_LibReference(string libReference) => this.libReference = libReference ?? "";
        public string GetState_ComponentDescription() => description;
        public void SetState_ComponentDescription(string description) => this.description = description ?? "";
        public ISch_Parameter GetState_SchDesignator() => Designator;

        public ISch_Implementation AddSchImplementation()
        {
            var implementation = new SchImplementation();
            AddSchObject(implementation);
            return implementation;
        }

        public void AddPart() => PartCount++;

        public void DeletePart(int index)
        {
            if (PartCount > 0)
            {
                PartCount--;
            }
        }

        internal static SchParameter NewParameter(string name, string text)
        {
            var parameter = new SchParameter();
            parameter.SetState_Name(name);
            parameter.SetState_Text(text);
            return parameter;
        }
    }

    // A new library holds one component named Component_1, as a new document in the host does;
    // loading a missing or empty file keeps that state.
    public class SchLib : SchObject, ISch_Lib
    {
        public const string DefaultComponentName = "Component_1";

        public SchLib()
        {
            var component = new SchComponent();
            component.SetState_LibReference(DefaultComponentName);
            component.Comment.SetState_Text(DefaultComponentName);
            AddSchObject(component);
        }

        internal override TObjectId ObjectId => TObjectId.eNoObject;
        internal IEnumerable<SchComponent> Components => Children.OfType<SchComponent>();

        public void LoadFromFile(string filePath)
        {
            if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
            {
                return;
            }

            // Unlike the host, which keeps a .SchLib as a binary compound document, this stub
            // reads the file as XML, so loading a library the host wrote throws an XML error here
            // instead of giving its components.
            var root = XDocument.Load(filePath).Root;
            if (root?.Name != "SchLib")
            {
                throw new InvalidDataException($"'{filePath}' is not a schematic library of the stand-in host.");
            }

            Children.Clear();
            foreach (var element in root.Elements("Component"))
            {
                var component = new SchComponent();
                component.SetState_LibReference((string)element.Attribute("LibReference"));
                component.SetState_ComponentDescription((string)element.Attribute("Description"));
                component.Comment.SetState_Text((string)element.Attribute("Comment") ?? "*");
                component.Designator.SetState_Text((string)element.Attribute("Designator") ?? "U?");
                foreach (var p in element.Elements("Parameter"))
                {
                    component.AddSchObject(SchComponent.NewParameter((string)p.Attribute("Name"), (string)p.Attribute("Value")));
                }

                AddSchObject(component);
            }
        }

        public void SaveToFile(string filePath)
        {
            var root = new XElement("SchLib", Components.Select(c => new XElement("Component",
                new XAttribute("LibReference", c.GetState_LibReference()),
                new XAttribute("Description", c.GetState_ComponentDescription()),
                new XAttribute("Comment", c.Comment.GetState_Text()),
                new XAttribute("Designator", c.Designator.GetState_Text()),
                c.Children.OfType<SchParameter>().Select(p => new XElement("Parameter",
                    new XAttribute("Name", p.GetState_Name()), new XAttribute("Value", p.GetState_Text()))))));
            new XDocument(root).Save(filePath);
        }
    }

    public static partial class ISch_BasicContainerHelper
    {
        public static void SchIterator_Destroy(this ISch_BasicContainer container, ref ISch_Iterator iterator) => container.SchIterator_Destroy(ref iterator);
    }

    public static partial class ISch_IteratorHelper
    {
        public static void AddFilter_ObjectSet(this ISch_Iterator iterator, TObjectSet objectSet) => iterator.AddFilter_ObjectSet(objectSet);
        public static ISch_BasicContainer FirstSchObject(this ISch_Iterator iterator) => iterator.FirstSchObject();
    }

    public static partial class ISch_LibHelper
    {
        public static ISch_Iterator SchLibIterator_Create(this ISch_Lib lib) => lib.SchIterator_Create();
    }

    public static partial class ISch_ComponentHelper
    {
        public static ISch_Parameter GetState_SchComment(this ISch_Component component) => (component as SchComponent)?.Comment;
    }
}
