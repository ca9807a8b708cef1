/*
 * Provides the tests' shared helpers: fresh temporary folders, copies of the Data folder, opening
 * component library documents through GlobalVars.Client, and building a ComponentModel. OpenModel
 * replaces the global client, resets VaultServer onto a new folder and installs a dispatcher
 * synchronization context, which Pump then drives. Because these helpers replace process-wide
 * state, the assembly attribute turns off parallel test runs.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using ComponentLib;
using DXP;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Services;
using SingleComponentEditor.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SingleComponentEditor.Tests
{
    // Copies the stand-in's sample files into a new folder, opens them through the host stand-in and creates
    // the plug-in's model as its start does, on a fresh vault and a dispatcher that the test pumps.
    internal static class TestFiles
    {
        /// <summary>
        /// Resolved against the test assembly's base directory, so the sample files must be
        /// deployed beside it.
        /// </summary>
        public static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        public static string NewFolder()
        {
            // The hyphen-free GUID gives each call its own subfolder, so copies from different
            // calls do not collide.
            var dir = Path.Combine(Path.GetTempPath(), "sce-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string CopySample(string name = "Sample.CmpLib")
        {
            var dir = NewFolder();
            // Every Data file is copied, so any other sample files share the returned file's
            // folder; name only picks the path returned.
            foreach (var file in Directory.GetFiles(DataDir))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }

            return Path.Combine(dir, name);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the opened document is not a component library
        /// document.
        /// </summary>
        public static IComponentLibraryDocument Open(string path) =>
            (IComponentLibraryDocument)GlobalVars.Client.OpenDocument("CMPLIB", path);

        public static IComponentLibraryDocument Reopen(IComponentLibraryDocument document)
        {
            GlobalVars.Client.CloseDocument((IServerDocument)document);
            return Open(document.GetFileName());
        }

        public static ComponentModel OpenModel(string path = null)
        {
            // Order matters: Open uses GlobalVars.Client, and the context must exist before the
            // model starts async work.
            GlobalVars.Client = new Client();
            VaultServer.Reset(NewFolder());
            SynchronizationContext.SetSynchronizationContext(new WindowsBase.DispatcherContext(Dispatcher.CurrentDispatcher));
            return new ComponentModel(new LibraryComponent(Open(path ?? CopySample())), Dispatcher.CurrentDispatcher, new DialogsService());
        }

        /// <summary>
        /// Valid only after OpenModel has set a Client; otherwise the cast throws.
        /// </summary>
        public static ClientApi Host => ((Client)GlobalVars.Client).Api;

        /// <summary>
        /// The test fails if done does not return true within 20 seconds of pumping.
        /// </summary>
        public static void Pump(Func<bool> done) => Assert.True(WindowsBase.DispatcherContext.PumpUntil(done, TimeSpan.FromSeconds(20)));
    }
}
