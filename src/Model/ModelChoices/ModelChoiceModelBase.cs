/*
 * Holds a model choice and its owning component and exposes the model link's fields as properties.
 * The link is fetched from the model choice on each access, so every property reads and writes the
 * same link state. IsLocal and IsReleased are derived from those fields and drive the state logic
 * of subclasses.
 */
using ComponentLib;
using DXP;
using EDP;
using Utils = DXP.Utils;
using SingleComponentEditor.Infrastructure;

namespace SingleComponentEditor.Model.ModelChoices
{
    public abstract class ModelChoiceModelBase : IModelChoiceModelBase
    {
        /// <summary>
        /// Owning component, which supplies the component directory, vault GUID, modified flag and
        /// library document to subclasses.
        /// </summary>
        protected readonly LibraryComponent LibraryComponent;
        private IModelChoice modelChoice;

        public IModelChoice ModelChoice
        {
            get => modelChoice;
            set => modelChoice = value;
        }

        public abstract string DocumentKind { get; }

        public ModelChoiceModelBase(IModelChoice modelChoice, LibraryComponent libraryComponent)
        {
            this.LibraryComponent = libraryComponent;
            this.modelChoice = modelChoice;
        }

        public string ModelKind => this.RequiredModel.GetModelKind();

        /// <summary>
        /// Getters return null when the choice has no link. The setters for VaultGuid, ItemGuid,
        /// RevisionGuid, RevisionId, AltPath and Id throw NullReferenceException in that case,
        /// while the Source GUID and ModelModified setters do nothing.
        /// </summary>
        public virtual string VaultGuid
        {
            get => this.ModelLink?.GetVaultGUID();
            set => this.ModelLink.SetVaultGUID(value);
        }

        /// <summary>
        /// Resolved again on every access from the current VaultGuid, so a new VaultGuid takes
        /// effect immediately.
        /// </summary>
        public IEDMS_Vault Vault => IEDMS_VaultManagerHelper.GetInstalledVaultByGUID(Utils.GetVaultManager(), this.VaultGuid);

        public virtual string ItemGuid
        {
            get => this.ModelLink?.GetItemGUID();
            set => this.ModelLink.SetItemGUID(value);
        }

        public string RevisionGuid
        {
            get => this.ModelLink?.GetRevisionGUID();
            set => this.ModelLink.SetRevisionGUID(value);
        }

        public string SourceVaultGUID
        {
            get => this.ModelLink?.GetSourceVaultGUID();
            set => this.ModelLink?.SetSourceVaultGUID(value);
        }

        public string SourceItemGUID
        {
            get => this.ModelLink?.GetSourceItemGUID();
            set => this.ModelLink?.SetSourceItemGUID(value);
        }

        public string SourceRevisionGUID
        {
            get => this.ModelLink?.GetSourceRevisionGUID();
            set => this.ModelLink?.SetSourceRevisionGUID(value);
        }

        public string RevisionId
        {
            get => this.ModelLink?.GetRevisionId();
            set => this.ModelLink.SetRevisionId(value);
        }

        public virtual string AltPath
        {
            get => this.ModelLink?.GetAltPath();
            set => this.ModelLink.SetAltPath(value);
        }
        public bool IsLocal => !string.IsNullOrEmpty(this.AltPath);

        public bool ModelModified
        {
            // A missing link reads as not modified.
            get => this.ModelLink?.GetModelModified() ?? false;
            set => this.ModelLink?.SetModelModified(value);
        }

        public string Id
        {
            get => this.ModelLink?.GetModelName();
            set => this.ModelLink.SetModelName(value);
        }

        /// <summary>
        /// Both GUIDs must be non-empty; clearing either one makes the model unreleased.
        /// </summary>
        public bool IsReleased => !string.IsNullOrEmpty(this.ItemGuid) && !string.IsNullOrEmpty(this.RevisionGuid);

        public virtual IModelLink ModelLink
        {
            // Not cached here, so replacing the link on the model choice is seen at once.
            get => IModelChoiceHelper.GetModelLink(this.modelChoice);
            set => this.modelChoice.SetModelLink(value);
        }

        public IRequiredModel RequiredModel
        {
            get => IModelChoiceHelper.GetRequiredModel(this.modelChoice);
            set => this.modelChoice.SetRequiredModel(value);
        }

        /// <summary>
        /// A new empty array is returned on each read unless a subclass overrides it.
        /// </summary>
        public virtual string[] DependentFiles => new string[0];
    }
}
