/*
 * Declares the model-choice data the editor reads. The base interface holds where a model lives
 * and the GUIDs of its source, and the derived one adds state, names, flags and a usage count.
 */
using ComponentLib;
using DXP;

namespace SingleComponentEditor.Model.ModelChoices
{
    public interface IModelChoiceModelBase
    {
        string ModelKind { get; }
        string AltPath { get; }
        string DocumentKind { get; }
        string VaultGuid { get; }
        string ItemGuid { get; }
        /// <summary>
        /// The only settable member of the base interface.
        /// </summary>
        string RevisionGuid { get; set; }
        string SourceVaultGUID { get; }
        string SourceItemGUID { get; }
        string SourceRevisionGUID { get; }
        bool ModelModified { get; }
        IEDMS_Vault Vault { get; }
        IModelChoice ModelChoice { get; }
        string[] DependentFiles { get; }
    }

    public interface IModelChoiceModel : IModelChoiceModelBase
    {
        ModelState State { get; }
        string Name { get; }
        /// <summary>
        /// ModelName and Description are the writable members of the derived interface.
        /// </summary>
        string ModelName { get; set; }
        string Description { get; set; }
        string FolderGuid { get; }
        string RequiredModelName { get; }
        bool IsSystemModel { get; }
        int GetWhereUsedCount();
    }
}
