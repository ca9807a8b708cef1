using System;
using System.IO;
using ComponentLib;
using DXP;

namespace SingleComponentEditor.Tests
{
    // Copies the stand-in's sample files into a new folder and opens them through the host stand-in.
    internal static class TestFiles
    {
        public static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "sce-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string CopySample(string name = "Sample.CmpLib")
        {
            var dir = NewFolder();
            foreach (var file in Directory.GetFiles(DataDir))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }

            return Path.Combine(dir, name);
        }

        public static IComponentLibraryDocument Open(string path) =>
            (IComponentLibraryDocument)GlobalVars.Client.OpenDocument("CMPLIB", path);

        public static IComponentLibraryDocument Reopen(IComponentLibraryDocument document)
        {
            GlobalVars.Client.CloseDocument((IServerDocument)document);
            return Open(document.GetFileName());
        }
    }
}
