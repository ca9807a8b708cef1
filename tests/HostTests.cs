using System.Collections.Generic;
using DevExpress.Mvvm;
using DXP;
using SCH;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.ViewModel.Messages;
using SingleComponentEditor.ViewModel.ModelEditor;
using Xunit;

namespace SingleComponentEditor.Tests
{
    // What the host stand-in tells the plug-in's server module, and what the plug-in hands the host's pins panel.
    public class HostTests
    {
        [Fact]
        public void SavingAHeldDocumentTellsTheEditorAndTheActiveComponentReachesThePinsPanel()
        {
            var model = TestFiles.OpenModel();
            var client = (Client)DXP.GlobalVars.Client;
            // The module is registered under its ModuleName before saving, because the saved
            // notification is expected to come through it.
            client.ServerModules[SingleComponentEditorModule.ModuleName] = new SingleComponentEditorModule();
            var saved = new List<string>();
            Messenger.Default.Register<DocumentSavedMessage>(this, m => saved.Add(m.FileName));
            try
            {
                model.Save();
            }
            finally
            {
                // Messenger.Default is process-wide, so the registration is removed in finally to
                // keep later saves from adding to this list.
                Messenger.Default.Unregister<DocumentSavedMessage>(this);
            }

            var selectionManager = new ModelEditorSelectionManager();
            PinMappingEditService.SetActiveComponent(model.Component, selectionManager);

            Assert.Equal(new[] { model.FilePath }, saved);
            var panel = (PinsPanel)client.GetServerModuleByName(PinsPanel.ModuleName);
            Assert.Same(model.Component, panel.Component);
            Assert.Same(selectionManager, panel.SelectionManager);
        }
    }
}
