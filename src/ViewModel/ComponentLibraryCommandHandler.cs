/*
 * Connects a host's COM command dispatch to a single ComponentViewModel. The host calls members by
 * dispatch id. Refresh, LinkToVault, ReleaseToVault and RefreshModelLink forward to the view model
 * given at construction. Every GetState_ query answers by clearing argEnabled and argVisible, so
 * none of these commands is reported as available. ReleaseToVault turns its parameter string into
 * a silent flag and an elapsed time, then starts the view model's asynchronous release without
 * waiting for it. SupportsServiceImpl extends the base check so both handler interfaces can be
 * found by name.
 */
using ComponentLib;
using DXP;
using System;
using System.Runtime.InteropServices;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.ViewModel
{
    /// <summary>
    /// AutoDispatch exposes the class to COM clients through IDispatch only. Callers therefore bind
    /// by name or by the DispId values below, not by vtable layout.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    class ComponentLibraryCommandHandler : SupportService, IComponentLibraryCommandHandler, IComponentLibraryCommandHandler2
    {
        /// <summary>
        /// The one view model that every forwarding command acts on. It is set in the constructor
        /// and never reassigned.
        /// </summary>
        private readonly ComponentViewModel viewModel;

        /// <summary>
        /// Stores the view model without a null check. The forwarding commands dereference it on
        /// every call.
        /// </summary>
        public ComponentLibraryCommandHandler(ComponentViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        #region IComponentLibraryCommandHandler Members

        /// <summary>
        /// Each member takes its DispId from DispatchIds, and that number is what the host
        /// dispatches on. Changing an enum value or an attribute changes which method a host call
        /// reaches.
        /// </summary>
        [DispId((int)DispatchIds.HandleSetComponentSet)]
        public void HandleSetComponentSet(object argComponentSet)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.Add)]
        public void Add(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.ClearContents)]
        public void ClearContents(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.Copy)]
        public void Copy(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.Cut)]
        public void Cut(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.CopyComponent)]
        public void CopyComponent(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.CutComponent)]
        public void CutComponent(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.Delete)]
        public void Delete(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.Disable)]
        public void Disable(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.Enable)]
        public void Enable(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.GenerateComponents)]
        public void GenerateComponents(object argComponentGenerator)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.Insert)]
        public void Insert(string argObjectKind, int argObjectIndex)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.EditPinMapping)]
        public void EditPinMapping(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.Paste)]
        public void Paste(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.PasteComponent)]
        public void PasteComponent(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.Redo)]
        public void Redo(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.Refresh)]
        public void Refresh(ref string argParameters)
        {
            // argParameters is ignored here; the refresh applies to the whole view model.
            viewModel.Refresh();
        }

        [DispId((int)DispatchIds.LinkToVault)]
        public void LinkToVault(ref string argParameters)
        {
            // The raw parameter string is passed on unparsed, so the view model does its own
            // parsing. It is passed by value, so the host's ref string comes back unchanged.
            viewModel.LinkToVault(argParameters);
        }

        [DispId((int)DispatchIds.ReleaseToVault)]
        public void ReleaseToVault(ref string argParameters)
        {
            // One buffer is reused for both lookups below, so each lookup's result is read right
            // after that lookup.
            string parameterValue = string.Empty;
            // runSilent is true only when the RunSilent entry is found and its value equals "true"
            // in any letter case. For example "TRUE" gives true, while "1" or a missing entry
            // gives false.
            var runSilent = Utils.GetParamterValue(argParameters, "RunSilent", ref parameterValue) && string.Equals(parameterValue, "true", StringComparison.OrdinalIgnoreCase);
            // Zero is the elapsed time whenever the entry is missing or empty.
            var elapsedTime = 0;
            if (Utils.GetParamterValue(argParameters, "ElapsedTime", ref parameterValue) && !string.IsNullOrEmpty(parameterValue))
            {
                // The TryParse result is ignored; on failure int.TryParse writes 0 to elapsedTime.
                // For example "45" gives 45 and "12s" gives 0.
                int.TryParse(parameterValue, out elapsedTime);
            }
            // Returns to the host as soon as the release task has started. Passing false means the
            // continuation after the await need not resume on the calling context. Cancellation is
            // swallowed and other exceptions are only traced by FireAndForget, so neither reaches
            // the COM caller.
            TaskHelper.FireAndForget(viewModel.ReleaseToVault(runSilent, elapsedTime), false);
        }

        [DispId((int)DispatchIds.Undo)]
        public void Undo(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.ClearTargetItems)]
        public void ClearTargetItems(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.ChangeTargetItem)]
        public void ChangeTargetItem(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.ShowInVaultExplorer)]
        public void ShowInVaultExplorer(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.BatchRenameByTemplate)]
        public void BatchRenameByTemplate(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.Clone)]
        public void Clone(ref string argParameters)
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.UpdateItemToLatestRevision)]
        public void UpdateItemToLatestRevision(string argItemGUID)
        {
        }

        [DispId((int)DispatchIds.Internal_GetSelectedComponents)]
        public object Internal_GetSelectedComponents()
        {
            throw new NotImplementedException();
        }

        [DispId((int)DispatchIds.GetState_Add)]
        public void GetState_Add(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            // Only the enabled and visible flags are written. argChecked and argCaption keep
            // whatever values the host passed in, and argImage is ignored.
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_ClearContents)]
        public void GetState_ClearContents(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_Copy)]
        public void GetState_Copy(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_Cut)]
        public void GetState_Cut(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_CopyComponent)]
        public void GetState_CopyComponent(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_CutComponent)]
        public void GetState_CutComponent(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_Delete)]
        public void GetState_Delete(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_Disable)]
        public void GetState_Disable(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_Enable)]
        public void GetState_Enable(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_GenerateComponents)]
        public void GetState_GenerateComponents(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_Insert)]
        public void GetState_Insert(string argObjectKind, int argObjectIndex, ref bool argEnabled, ref bool argVisible, ref string argCaption)
        {
            // Insert's state query has its own signature, with an object kind and index and no
            // checked flag or image. It still hides and disables the command whatever kind or
            // index is asked about.
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_EditPinMapping)]
        public void GetState_EditPinMapping(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_Paste)]
        public void GetState_Paste(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_PasteComponent)]
        public void GetState_PasteComponent(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_Redo)]
        public void GetState_Redo(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_LinkToVault)]
        public void GetState_LinkToVault( ref string argParameters, ref bool argEnabled, ref bool argChecked,
            ref bool argVisible, ref string argCaption, string argImage)
        {
            // This query reports LinkToVault as hidden and disabled, yet a direct call by dispatch
            // id still reaches the forwarding method and the view model.
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_ReleaseToVault)]
        public void GetState_ReleaseToVault(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            // ReleaseToVault is likewise reported hidden and disabled, although the command method
            // starts a release when invoked directly.
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_Undo)]
        public void GetState_Undo(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_ClearTargetItems)]
        public void GetState_ClearTargetItems(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_ChangeTargetItem)]
        public void GetState_ChangeTargetItem(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_ShowInVaultExplorer)]
        public void GetState_ShowInVaultExplorer(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_BatchRenameByTemplate)]
        public void GetState_BatchRenameByTemplate(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        [DispId((int)DispatchIds.GetState_Clone)]
        public void GetState_Clone(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            argEnabled = false;
            argVisible = false;
        }

        #endregion

        #region IComponentLibraryCommandHandler2 Members

        [DispId((int)DispatchIds.RefreshModelLink)]
        public void RefreshModelLink(ref string argParameters)
        {
            // Part of the second interface. Like LinkToVault, it forwards the raw parameter string
            // for the view model to interpret.
            viewModel.RefreshModelLink(argParameters);
        }

        [DispId((int)DispatchIds.GetState_DocumentOptions)]
        public void GetState_DocumentOptions(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage)
        {
            // The document options state from the second interface is reported the same way as the
            // first interface's commands.
            argEnabled = false;
            argVisible = false;
        }

        #endregion

        /// <summary>
        /// Returns true for any name the base class supports, plus the two interface names. The
        /// comparison uses ==, which is ordinal and case-sensitive, so
        /// "componentlibrarycommandhandler" in lower case is not matched here.
        /// </summary>
        protected override bool SupportsServiceImpl(string argServiceName)
        {
            return base.SupportsServiceImpl(argServiceName) || argServiceName == "ComponentLibraryCommandHandler"
                || argServiceName == "ComponentLibraryCommandHandler2";
        }
    }
}
