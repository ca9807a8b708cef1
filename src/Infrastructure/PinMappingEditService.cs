/*
 * Connects the component editor to a pin-mapping editor hosted in a separately loaded server
 * module. Each public method first resolves that module through GetPinMappingEditor, which may
 * start it, then casts it to the editor and selection-controller interfaces and forwards the call
 * to whichever is present. SetActiveComponent hands over the component and its selection manager,
 * OnComponentChanged resends the component, and ShowEditor opens the editor.
 */
using ComponentLib;
using DXP;
using SingleComponentEditor.Infrastructure.Helpers;
using SCH;
using System;
using GlobalVars = DXP.GlobalVars;

#nullable disable

namespace SingleComponentEditor.Infrastructure
{
    static class PinMappingEditService
    {
        private const string PinsPanelServerModuleName = "Altium.PinsPanel";
        private const string PinMappingEnabledServerSettingName = "Components.PinMapping.Enabled";
        private const string PinMappingEnabledSettingPositiveValue = "true";
        private const string PinMappingEnabledSettingNegativeValue = "false";
        private const string PinMappingLicenseName = "Altium_AFS_PinMapping";

        public const string LibraryComponentNotification = "altium.dxp.libcomponent";

        public const int ComponentPinMappingModified = 601;
        public const int ComponentFileSaveRequested = 602;

        public static void SetActiveComponent(
          IComponentDefinition component,
          IModelEditorSelectionManager selectionManager)
        {
            IComponentPinMappingEditor editor;
            IModelEditorSelectionManagerController selectionController;
            // This call may start the server module and throws InvalidOperationException if the
            // module cannot be started or found.
            GetPinMappingEditor(out editor, out selectionController);
            if (editor != null)
                editor.SetComponent(component, false);
            if (selectionController == null)
                return;
            selectionController.SetManager(selectionManager);
        }

        public static void OnComponentChanged(IComponentDefinition component)
        {
            IComponentPinMappingEditor editor;
            IModelEditorSelectionManagerController selectionController;
            GetPinMappingEditor(out editor, out selectionController);
            if (editor == null)
                return;
            editor.SetComponent(component, true);
        }

        public static void ShowEditor()
        {
            IComponentPinMappingEditor editor;
            IModelEditorSelectionManagerController selectionController;
            GetPinMappingEditor(out editor, out selectionController);
            if (editor != null)
                editor.ShowEditor();
            // The feature is tracked even when the module exposes no editor interface.
            MonitorHelper.TrackFeature("SingleComponentEditor", "OpenPinsPanelAction");
        }

        private static void GetPinMappingEditor(
            out IComponentPinMappingEditor editor,
            out IModelEditorSelectionManagerController selectionController)
        {
            IServerModule pinsPanelModule = GlobalVars.Client.GetServerModuleByName(PinsPanelServerModuleName);
            if (pinsPanelModule == null)
            {
                // The second lookup is needed because StartServer returns only success or failure;
                // a started module that still cannot be found is also treated as an error.
                if (!GlobalVars.Client.StartServer(PinsPanelServerModuleName))
                    throw new InvalidOperationException("Cannot start Altium.PinsPanel module");
                pinsPanelModule = GlobalVars.Client.GetServerModuleByName(PinsPanelServerModuleName);
                if (pinsPanelModule == null)
                    throw new InvalidOperationException("Altium.PinsPanel module is not available");
            }
            // The as casts let the module implement either interface on its own, so each result
            // may be null and callers check both.
            editor = pinsPanelModule as IComponentPinMappingEditor;
            selectionController = pinsPanelModule as IModelEditorSelectionManagerController;
        }
    }
}
