/*
 * Hosts a preview frame, created from the global design data, inside a Windows Forms control, and
 * points it at either a local model file or a released vault file. The constructor wires up the
 * frame, its host and the selection manager. Dispose unwires them in reverse order: manager, host,
 * then parent window.
 */
using DXP;

using SCH;

using System;
using System.Windows.Forms;
using GlobalVars = DXP.GlobalVars;

namespace SingleComponentEditor.ViewModel.ModelEditor
{
    /// <summary>
    /// This Class can be used to Setup and then use a preview Painter.
    /// </summary>
    public class PreviewPainter : System.IDisposable
    {
        private IEDesignData_PreviewFrame previewFrame;
        private ExternalFormComponent externalFormHolder;

        /// <summary>
        /// Returns the frame as a selection manager controller only when the frame exists,
        /// implements ISupportService and reports the named service; otherwise it returns null, so
        /// the null-conditional calls in the constructor and Dispose do nothing.
        /// </summary>
        private IModelEditorSelectionManagerController SelectionManagerController
        {
            get
            {
                if (this.previewFrame == null)
                    return null;

                var serviceSupport = this.previewFrame as ISupportService;
                if (serviceSupport == null || !serviceSupport.SupportsService("ModelEditorSelectionManagerController"))
                    return null;

                return this.previewFrame as IModelEditorSelectionManagerController;
            }
        }

        public PreviewPainter(System.Windows.Forms.Control previewControl, IModelEditorSelectionManager selectionManager)
        {
            this.previewFrame = IEDesignDataInterfaceHelper.CreatePreviewFrame(GlobalVars.EDesignData);
            this.externalFormHolder = new ExternalFormComponent(previewControl);
            this.externalFormHolder.SetExternalForm(this.previewFrame as IExternalForm);
            // Links the given selection manager to the frame, skipped when the frame lacks the
            // controller service.
            this.SelectionManagerController?.SetManager(selectionManager);
        }

        public void SetLocalFile(string filePath, string modelName)
        {
            this.previewFrame.SetState_Preview(filePath, modelName);
        }

        public void SetReleasedFile(IEDMS_Vault vault, string itemRevisionGuid, string filePath, TULB_ReleasedFileType fileType)
        {
            IEDesignData_PreviewFrameHelper.SetState_PreviewForReleasedFile(this.previewFrame, vault, itemRevisionGuid, filePath, fileType);
        }

        #region IDisposable
        /// <summary>
        /// Reverses the constructor: resets the manager, makes the host drop the frame, and clears
        /// the frame's parent window when it is an external form.
        /// </summary>
        public void Dispose()
        {
            this.SelectionManagerController?.ResetManager();
            this.externalFormHolder.SetExternalForm(null);

            IExternalForm externalForm = this.previewFrame as IExternalForm;
            if (externalForm != null)
                externalForm.SetParentWindow(null);
        }
        #endregion
    }
}
