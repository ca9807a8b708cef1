/*
 * Releases one datasheet. If a vault item already has a matching FileHash parameter, that item is
 * reused; otherwise a new item is scripted in the datasheet folder, and the folder is created
 * first if none was supplied. In both cases the resulting item GUID is stored on the model.
 * CreateItemLink then builds the link from the component item to that datasheet item from
 * datasheet.ItemGuid and the file details.
 */
using System.Windows.Threading;
using SingleComponentEditor.Model.ModelChoices;

namespace SingleComponentEditor.Model.Releaser.Preparers
{
	internal class DatasheetPreparer : PreparerBase
	{
		private readonly DatasheetModel datasheet;

		/// <summary>
		/// Not readonly, because EnsureDatasheetFolder may fill it; the caller reads it back
		/// through DatasheetFolder and passes it to the next preparer.
		/// </summary>
		private DXP.IULB_Folder datasheetFolder;

		public DatasheetPreparer(DatasheetModel datasheet, DXP.IULB_Folder datasheetFolder,
			Infrastructure.Interfaces.ISingleComponentLibrary component,
			Infrastructure.Interfaces.ILifeCycleDefinitionManager lifeCycleDefinitionManager,
			Infrastructure.Interfaces.IRevisionNamingSchemeManager revisionNamingSchemeManager,
			Infrastructure.Interfaces.IReleaseInteractionService interactionService, Dispatcher dispatcher)
			: base(component, lifeCycleDefinitionManager, revisionNamingSchemeManager, interactionService, dispatcher)
		{
			this.datasheet = datasheet;
			this.datasheetFolder = datasheetFolder;
		}

		public DXP.IULB_Folder DatasheetFolder => datasheetFolder;

		public override void PrepareScript(DXP.IEDM_Script script)
		{
			var datasheetItemGuid = Infrastructure.Helpers.VaultHelper.GetItemGuidByParameter(Component.Vault, "FileHash", datasheet.Hash);

			// A hash match returns early, so nothing is added to the script for this datasheet.
			if (!string.IsNullOrEmpty(datasheetItemGuid))
			{
				datasheet.ItemGuid = datasheetItemGuid;
				return;
			}

			EnsureDatasheetFolder();

			var datasheetRevision = PrepareModelItemScript(script, datasheet, datasheetFolder, null, null);

			datasheet.ItemGuid = datasheetRevision.GetItemGUID();
		}

		private void EnsureDatasheetFolder()
		{
			if (datasheetFolder == null)
			{
				datasheetFolder = Infrastructure.Helpers.VaultHelper.CreateDatasheetFolder(Component.Vault, Component.VaultFolderGuid);
			}
		}

		public DXP.IULB_ItemLink CreateItemLink(string componentGuid)
		{
			var link = DXP.IEDMS_VaultHelper.CreateItemLink(Component.Vault);
			link.SetLinkTypeGUID("3F4AE0F7-CE34-4626-B5AE-C87D2E3AE56D");
			link.SetParentVaultGUID(Component.VaultGuid);
			link.SetParentItemGUID(componentGuid);
			link.SetChildVaultGUID(Component.VaultGuid);
			link.SetChildItemGUID(datasheet.ItemGuid);
			link.SetParameter("FileName", datasheet.FileName);
			link.SetParameter("FileHash", datasheet.Hash);
			link.SetParameter("FileSize", datasheet.Size);
			link.SetParameter("Caption", datasheet.Caption);
			return link;
		}
	}
}
