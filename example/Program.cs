// The host's part: opens the sample .CmpLib in the host stand-in, starts the plug-in's editor on it as the
// host does, sends the host's commands to the editor's command handler and prints what came back, then applies
// the vault's released component to the open editor as the host does.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using ComponentLib;
using DXP;
using SingleComponentEditor;

namespace Example
{
    internal static class Program
    {
        private static int Main()
        {
            // Async continuations posted by the editor are sent to this thread's dispatcher. This
            // is the same dispatcher that is handed to the editor below, so the editor's awaits
            // resume here.
            SynchronizationContext.SetSynchronizationContext(new WindowsBase.DispatcherContext(Dispatcher.CurrentDispatcher));
            // Each run gets its own GUID-named temp folder holding copies of the Data files, so
            // the steps below change those copies and not the shipped samples.
            var folder = Path.Combine(Path.GetTempPath(), "sce-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            // ServerModules and Api are reached through the concrete Client; IClient offers
            // neither.
            var client = (Client)GlobalVars.Client;
            // The CMPLIB kind makes the client open the file as a component library document,
            // which this cast relies on. A missing file gives null instead.
            var document = (IComponentLibraryDocument)client.OpenDocument("CMPLIB", Path.Combine(folder, "Sample.CmpLib"));
            Print("Opened", document);

            var module = new SingleComponentEditorModule();
            // Registering under the module's name lets lookups by name find the plug-in.
            client.ServerModules[SingleComponentEditorModule.ModuleName] = module;
            ComponentEditor editor;
            try
            {
                editor = module.OpenDocument(document, Dispatcher.CurrentDispatcher);
            }
            catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException || e is TypeInitializationException)
            {
                // A failure to load the editor's types ends the run with exit code 2, kept apart
                // from the 0 of a full run.
                Console.WriteLine($"The editor needs WPF, which this runtime lacks: {e.GetType().Name}: {e.Message}");
                return 2;
            }

            var parameters = string.Empty;
            // The handler takes its parameters by ref. Refresh is sent with none.
            editor.CommandHandler.Refresh(ref parameters);
            Print("Refresh", document);

            var vault = VaultServer.Instance;
            // Parameters are Name=Value pairs joined by |. The doubled braces yield the literal
            // braces of the folder GUID, and the item and revision GUIDs are left empty.
            parameters = $"RunSilent=True|VaultGUID={vault.GetVaultGUID()}|FolderGUID={{5EED0004-0000-4000-8000-000000000001}}|ItemGUID=|RevisionGUID=";
            editor.CommandHandler.LinkToVault(ref parameters);
            Print("LinkToVault", document);

            parameters = "RunSilent=True";
            editor.CommandHandler.ReleaseToVault(ref parameters);
            // The release completes on the dispatcher. This call waits, with a 30-second limit,
            // until the document has a top group whose first component carries a revision GUID,
            // and only then prints.
            WindowsBase.DispatcherContext.PumpUntil(() => document.GetComponentSet().TopGroup() != null && !string.IsNullOrEmpty(FirstComponent(document).GetRevisionGUID()), TimeSpan.FromSeconds(30));
            Print("ReleaseToVault", document);

            // The host applies the vault's released component CMP-0100 to the open editor.
            editor.SaveComponentToConnectedWorkspace(vault.GetVaultGUID(), "{A1000000-0000-0000-0000-000000000100}", "{A1000000-0000-0000-0000-000000000101}");
            // In the same way, this waits until the applied component's part number shows up among
            // the first component's parameters.
            WindowsBase.DispatcherContext.PumpUntil(() => Parameters(document).Contains("Manufacturer Part Number=RC0603FR-0710KL"), TimeSpan.FromSeconds(30));
            Print("SaveComponentToConnectedWorkspace", document);
            Console.WriteLine("Parameters: " + Parameters(document));
            // Errors come first and warnings after them, all on one line.
            Console.WriteLine("Messages shown: " + string.Join(" | ", client.Api.Errors.Concat(client.Api.Warnings)));

            module.CloseDocument(document);
            return 0;
        }

        private static IComponentDefinition FirstComponent(IComponentLibraryDocument document)
        {
            var group = document.GetComponentSet().TopGroup();
            // This assumes the top group exists and holds at least one component definition; index
            // 0 is the first of them.
            return IComponentDefinitionListHelper.Get(group.ComponentDefinitions(), 0);
        }

        private static string Parameters(IComponentLibraryDocument document)
        {
            var parameters = FirstComponent(document).Parameters();
            // Builds Name=Value for each parameter of the first component, joined by |. Parameters
            // A with value 1 and B with value 2 give A=1|B=2.
            return string.Join("|", Enumerable.Range(0, parameters.Count()).Select(i => IParameterListHelper.Get(parameters, i)).Select(p => $"{p.GetName()}={p.GetValue()}"));
        }

        private static void Print(string step, IComponentLibraryDocument document)
        {
            var component = FirstComponent(document);
            // Prints one line per step with the file name, the set's vault GUID, and the first
            // component's HRID, item GUID and revision GUID, so the effect of each step can be
            // compared.
            Console.WriteLine($"{step}: {Path.GetFileName(document.GetFileName())} vault={document.GetComponentSet().GetVaultGUID()} " +
                              $"id={component.GetItemHRID()} item={component.GetGUID()} revision={component.GetRevisionGUID()}");
        }
    }
}
