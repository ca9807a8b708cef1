// Stand-in for the host's ComponentLib command handler interfaces: the commands of a component library document's editor that the host routes to the plug-in.
namespace ComponentLib
{
    /// <summary>
    /// Declares the editor commands with no behaviour. Most commands take a parameter string by
    /// reference. Each GetState_ method reports through its ref arguments whether its command is
    /// enabled and visible, and what its caption is; all but GetState_Insert also report whether
    /// the command is checked. The second interface adds a model link refresh and a document
    /// options state query.
    /// </summary>
    public interface IComponentLibraryCommandHandler
    {
        void HandleSetComponentSet(object argComponentSet);
        void Add(ref string argParameters);
        void ClearContents(ref string argParameters);
        void Copy(ref string argParameters);
        void Cut(ref string argParameters);
        void CopyComponent(ref string argParameters);
        void CutComponent(ref string argParameters);
        void Delete(ref string argParameters);
        void Disable(ref string argParameters);
        void Enable(ref string argParameters);
        void GenerateComponents(object argComponentGenerator);
        void Insert(string argObjectKind, int argObjectIndex);
        void EditPinMapping(ref string argParameters);
        void Paste(ref string argParameters);
        void PasteComponent(ref string argParameters);
        void Redo(ref string argParameters);
        void Refresh(ref string argParameters);
        void LinkToVault(ref string argParameters);
        void ReleaseToVault(ref string argParameters);
        void Undo(ref string argParameters);
        void ClearTargetItems(ref string argParameters);
        void ChangeTargetItem(ref string argParameters);
        void ShowInVaultExplorer(ref string argParameters);
        void BatchRenameByTemplate(ref string argParameters);
        void Clone(ref string argParameters);
        void UpdateItemToLatestRevision(string argItemGUID);
        object Internal_GetSelectedComponents();
        void GetState_Add(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_ClearContents(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_Copy(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_Cut(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_CopyComponent(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_CutComponent(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_Delete(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_Disable(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_Enable(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_GenerateComponents(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_Insert(string argObjectKind, int argObjectIndex, ref bool argEnabled, ref bool argVisible, ref string argCaption);
        void GetState_EditPinMapping(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_Paste(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_PasteComponent(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_Redo(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_LinkToVault(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_ReleaseToVault(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_Undo(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_ClearTargetItems(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_ChangeTargetItem(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_ShowInVaultExplorer(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_BatchRenameByTemplate(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
        void GetState_Clone(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
    }

    public interface IComponentLibraryCommandHandler2
    {
        void RefreshModelLink(ref string argParameters);
        void GetState_DocumentOptions(ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, string argImage);
    }
}
