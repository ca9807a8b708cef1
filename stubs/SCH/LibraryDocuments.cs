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

        private SimImplementationFile file;

        // The open document keeps the file it read; saving the document writes it back.
        public IImplementationFile GetSimModelFile() => file ?? (file = SimImplementationFile.Load(GetFileName()));

        protected override bool Save(string kind)
        {
            GetSimModelFile().SaveToFile(GetFileName());
            return true;
        }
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
