// Stand-in for the host SDK's PCB server (PCB): GlobalVars.PCBServer, footprint libraries, their
// iterators and loader/saver; a .PcbLib is kept in the stand-in's own XML:
// <PcbLib><Component Pattern Description/></PcbLib>
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PCB
{
    public static partial class GlobalVars
    {
        public static IPCB_ServerInterface PCBServer { get; set; } = new PcbServer();
    }

    public interface IPCB_ServerInterface
    {
    }

    public interface IPCB_Primitive
    {
    }

    public interface IPCB_LibComponent : IPCB_Primitive
    {
        string GetState_Pattern();
        void SetState_Pattern(string pattern);
        string GetState_Description();
        void SetState_Description(string description);
    }

    public interface IPCB_Library
    {
    }

    public interface IPCB_AbstractIterator
    {
    }

    public interface IPCB_LibraryIterator : IPCB_AbstractIterator
    {
    }

    public interface IPCB_LibraryLoaderSaver
    {
        void LoadFromFile(IPCB_Library library, string filePath);
        void SaveToFile(IPCB_Library library, string filePath);
    }

    public class PcbServer : IPCB_ServerInterface
    {
    }

    public class PcbLibComponent : IPCB_LibComponent
    {
        private string pattern = "";
        private string description = "";

        public string GetState_Pattern() => pattern;
        public void SetState_Pattern(string pattern) => this.pattern = pattern ?? "";
        public string GetState_Description() => description;
        public void SetState_Description(string description) => this.description = description ?? "";
    }

    // A new library holds one footprint named PCBComponent_1, as a new document in the host does.
    public class PcbLibrary : IPCB_Library
    {
        public const string DefaultComponentName = "PCBComponent_1";

        internal readonly List<PcbLibComponent> Components = new List<PcbLibComponent>();

        public PcbLibrary()
        {
            var component = new PcbLibComponent();
            component.SetState_Pattern(DefaultComponentName);
            Components.Add(component);
        }
    }

    public class PcbLibraryIterator : IPCB_LibraryIterator
    {
        private readonly List<IPCB_Primitive> items;
        private int index;

        public PcbLibraryIterator(IEnumerable<IPCB_Primitive> items)
        {
            this.items = items.ToList();
        }

        public IPCB_Primitive First()
        {
            index = 0;
            return Next();
        }

        public IPCB_Primitive Next() => index < items.Count ? items[index++] : null;
    }

    public class PcbLibraryLoaderSaver : IPCB_LibraryLoaderSaver
    {
        public void LoadFromFile(IPCB_Library library, string filePath)
        {
            var lib = (PcbLibrary)library;
            if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
            {
                return;
            }

            // Unlike the host, which keeps a .PcbLib as a binary compound document, this stub
            // reads the file as XML, so loading a library the host wrote throws an XML error here
            // instead of giving its footprints.
            var root = XDocument.Load(filePath).Root;
            if (root?.Name != "PcbLib")
            {
                throw new InvalidDataException($"'{filePath}' is not a PCB library of the stand-in host.");
            }

            lib.Components.Clear();
            foreach (var element in root.Elements("Component"))
            {
                var component = new PcbLibComponent();
                component.SetState_Pattern((string)element.Attribute("Pattern"));
                component.SetState_Description((string)element.Attribute("Description"));
                lib.Components.Add(component);
            }
        }

        public void SaveToFile(IPCB_Library library, string filePath)
        {
            var root = new XElement("PcbLib", ((PcbLibrary)library).Components.Select(c => new XElement("Component",
                new XAttribute("Pattern", c.GetState_Pattern()),
                new XAttribute("Description", c.GetState_Description()))));
            new XDocument(root).Save(filePath);
        }
    }

    public static partial class IPCB_ServerInterfaceHelper
    {
        public static IPCB_Library CreatePCBLibrary(this IPCB_ServerInterface server) => new PcbLibrary();

        public static void DestroyPCBLibrary(this IPCB_ServerInterface server, ref IPCB_Library library)
        {
            library = null;
        }

        // The stand-in host has no PCB library open in an editor.
        public static IPCB_Library GetPCBLibraryByPath(this IPCB_ServerInterface server, string filePath) => null;

        public static IPCB_Library LoadPCBLibraryFromFile(this IPCB_ServerInterface server, string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            var library = new PcbLibrary();
            new PcbLibraryLoaderSaver().LoadFromFile(library, filePath);
            return library;
        }
    }

    public static partial class IPCB_LibraryHelper
    {
        public static IPCB_LibraryIterator LibraryIterator_Create(this IPCB_Library library) => new PcbLibraryIterator(((PcbLibrary)library).Components);

        public static void LibraryIterator_Destroy(this IPCB_Library library, ref IPCB_LibraryIterator iterator)
        {
            iterator = null;
        }

        public static IPCB_LibraryLoaderSaver LibraryLoaderSaver_Create(this IPCB_Library library) => new PcbLibraryLoaderSaver();

        public static void LibraryLoaderSaver_Destroy(this IPCB_Library library, ref IPCB_LibraryLoaderSaver loader)
        {
            loader = null;
        }
    }

    public static partial class IPCB_AbstractIteratorHelper
    {
        public static IPCB_Primitive FirstPCBObject(this IPCB_AbstractIterator iterator) => ((PcbLibraryIterator)iterator).First();
        public static IPCB_Primitive NextPCBObject(this IPCB_AbstractIterator iterator) => ((PcbLibraryIterator)iterator).Next();
    }
}
