// Stand-in for the host's pins panel, its server module "Altium.PinsPanel" (the component pin mapping editor and
// the pin selection manager's controller): a plain panel that keeps the component and the selection manager it is
// given and notes that it was shown.
namespace SCH
{
    public class PinsPanel : DXP.IServerModule, IComponentPinMappingEditor, IModelEditorSelectionManagerController
    {
        public const string ModuleName = "Altium.PinsPanel";

        public object Component { get; private set; }

        public object SelectionManager { get; private set; }

        public bool IsShown { get; private set; }

        public void SetComponent(object component, bool isChanged) => Component = component;

        public void ShowEditor() => IsShown = true;

        public void SetManager(object manager) => SelectionManager = manager;

        public void ResetManager() => SelectionManager = null;
    }
}
