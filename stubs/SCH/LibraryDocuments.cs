// Stand-in for the host's library documents (SCH, PCB): the SCHLIB, PCBLIB and SimModel documents that the client
// opens (DXP.Client.DocumentOpeners); a new document's file is written at once with a new library's content.
using System.IO;
using DXP;

namespace SCH
{
    public class SimModelDocument : ServerDocument, ISimModelImplementationDocument
    {
        public SimModelDocument(string fileName) : base(fileName, "SimModel")
        {
        }

        public IImplementationFile GetSimModelFile() => SimImplementationFile.Load(GetFileName());
    }

    public static class LibraryDocuments
    {
        public static IServerDocument OpenSchLib(string path)
        {
            if (!File.Exists(path))
            {
                new SchLib().SaveToFile(path);
            }

            return new ServerDocument(path, "SCHLIB");
        }

        public static IServerDocument OpenPcbLib(string path)
        {
            if (!File.Exists(path))
            {
                new PCB.PcbLibraryLoaderSaver().SaveToFile(new PCB.PcbLibrary(), path);
            }

            return new ServerDocument(path, "PCBLIB");
        }

        public static IServerDocument OpenSimModel(string path)
        {
            if (!File.Exists(path))
            {
                new SimImplementationFile().SaveToFile(path);
            }

            return new SimModelDocument(path);
        }
    }
}
