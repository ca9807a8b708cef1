// Stand-in for the host SDK's schematic server (SCH): GlobalVars.SchServer, object ids and sets,
// the server interface and its helper (libraries, component info readers, object factory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SCH
{
    public enum TObjectId
    {
        eNoObject = 0,
        eSchComponent = 1,
        eParameter = 41,
        eImplementation = 45
    }

    public enum ObjectId
    {
        Component = (int)TObjectId.eSchComponent
    }

    public enum TIterationDepth
    {
        eIterateFirstLevel
    }

    public enum TObjectCreationMode
    {
        eFastCreate
    }

    public enum TParameterType
    {
        eParameterType_String
    }

    public enum TParameter_ReadOnlyState
    {
        eParameter_Editable
    }

    public class TObjectSet
    {
        private readonly HashSet<TObjectId> ids;

        public TObjectSet(params TObjectId[] ids)
        {
            this.ids = new HashSet<TObjectId>(ids);
        }

        public bool Contains(TObjectId id) => ids.Contains(id);
    }

    public static partial class GlobalVars
    {
        public static ISch_ServerInterface SchServer { get; set; } = new SchServer();
    }

    public interface ISch_ServerInterface
    {
        ISch_BasicContainer SchObjectFactory(TObjectId objectId, TObjectCreationMode mode);
        void DestroySchObject(ref ISch_BasicContainer schObject);
        ISch_Component LoadComponentFromLibrary(string libReference, string libraryPath);
    }

    public class SchServer : ISch_ServerInterface
    {
        public ISch_BasicContainer SchObjectFactory(TObjectId objectId, TObjectCreationMode mode)
        {
            switch (objectId)
            {
                case TObjectId.eSchComponent:
                    return new SchComponent();
                case TObjectId.eParameter:
                    return new SchParameter();
                case TObjectId.eImplementation:
                    return new SchImplementation();
                default:
                    return null;
            }
        }

        public void DestroySchObject(ref ISch_BasicContainer schObject)
        {
            schObject = null;
        }

        public ISch_Component LoadComponentFromLibrary(string libReference, string libraryPath)
        {
            if (!File.Exists(libraryPath))
            {
                return null;
            }

            var lib = new SchLib();
            lib.LoadFromFile(libraryPath);
            return lib.Components.FirstOrDefault(c => string.Equals(c.GetState_LibReference(), libReference, StringComparison.OrdinalIgnoreCase));
        }
    }

    public interface IComponentInfo
    {
        string GetState_CompName();
        string GetState_Description();
    }

    public interface ILibCompInfoReader
    {
        void ReadAllComponentInfo();
        int NumComponentInfos();
    }

    public class SchComponentInfo : IComponentInfo
    {
        private readonly string name;
        private readonly string description;

        public SchComponentInfo(string name, string description)
        {
            this.name = name;
            this.description = description;
        }

        public string GetState_CompName() => name;
        public string GetState_Description() => description;
    }

    public class LibCompInfoReader : ILibCompInfoReader
    {
        private readonly string filePath;
        internal readonly List<IComponentInfo> Infos = new List<IComponentInfo>();

        public LibCompInfoReader(string filePath)
        {
            this.filePath = filePath;
        }

        public void ReadAllComponentInfo()
        {
            Infos.Clear();
            var lib = new SchLib();
            lib.LoadFromFile(filePath);
            Infos.AddRange(lib.Components.Select(c => new SchComponentInfo(c.GetState_LibReference(), c.GetState_ComponentDescription())));
        }

        public int NumComponentInfos() => Infos.Count;
    }

    public static partial class ILibCompInfoReaderHelper
    {
        public static IComponentInfo GetState_ComponentInfo(this ILibCompInfoReader reader, int index)
        {
            var infos = ((LibCompInfoReader)reader).Infos;
            return index >= 0 && index < infos.Count ? infos[index] : null;
        }
    }

    public static partial class ISch_ServerInterfaceHelper
    {
        public static ILibCompInfoReader CreateLibCompInfoReader(this ISch_ServerInterface server, string filePath) => new LibCompInfoReader(filePath);

        public static void DestroyCompInfoReader(this ISch_ServerInterface server, ref ILibCompInfoReader reader)
        {
            reader = null;
        }

        // The stand-in host has no schematic library open in an editor.
        public static ISch_Document GetSchDocumentByPath(this ISch_ServerInterface server, string filePath) => null;

        public static ISch_Lib CreateSchLibrary(this ISch_ServerInterface server) => new SchLib();

        public static void DestroySchLibrary(this ISch_ServerInterface server, ref ISch_Lib lib)
        {
            lib = null;
        }
    }
}
