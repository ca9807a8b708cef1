// Stand-in for the host SDK's model editor, pin selection and pin mapping interfaces (SCH), the
// WinForms holder of a host-drawn form (ExternalFormComponent), and SCH.Interop's workspace preferences.
using System.Windows.Forms;

namespace SCH
{
    public enum TModelEditContext
    {
        meNew
    }

    public interface IModelEditor
    {
        bool EditModel(ISch_Implementation implementation, ISch_Component component, TModelEditContext context);
    }

    public interface IModelEditorSelectionListener
    {
        void PinSelectionChanged(string argNewSelectedPins);
    }

    public interface IModelEditorSelectionManager
    {
        void NotifyPinSelectionChanged(string argNewSelectedPins, string argModelID);
        void RegisterSelectionListener(object argListener, string argModelID);
        void UnregisterSelectionListener(object argListener);
        void Reset();
        void ClearPinSelection();
    }

    public interface IModelEditorSelectionManagerController
    {
        void SetManager(object manager);
        void ResetManager();
    }

    public interface IComponentPinMappingEditor
    {
        void SetComponent(object component, bool isChanged);
        void ShowEditor();
    }

    public interface IExternalForm
    {
        void SetParentWindow(object parent);
    }

    public class ExternalFormComponent
    {
        private readonly Control host;
        private IExternalForm form;

        public ExternalFormComponent(Control host)
        {
            this.host = host;
        }

        public void SetExternalForm(IExternalForm externalForm)
        {
            form = externalForm;
            form?.SetParentWindow(host);
        }
    }
}

namespace SCH.Interop
{
    public interface IWorkspacePreferences
    {
        string GetDefaultTemplateFile(string documentKind);
    }
}
