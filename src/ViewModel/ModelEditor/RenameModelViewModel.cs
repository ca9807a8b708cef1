using Altium.Controls.Wpf.Dialogs;

using DXP;

using SingleComponentEditor.Model.ModelChoices;


namespace SingleComponentEditor.ViewModel.ModelEditor
{
    /// <summary>
    /// Backs renaming a model choice. Name and description are editable, release notes are
    /// read-only, and accepting requires a change.
    /// </summary>
    public class RenameModelViewModel : ViewModelBase
    {
        private readonly string originalName;
        private readonly string originalDescription;
        private string name;
        private string description;

        public RenameModelViewModel(ModelChoiceModel model)
        {
            Title = "Rename " + model.Name;
            // Originals are not trimmed, unlike Name and Description. Surrounding whitespace in a
            // stored value therefore counts as a change.
            originalName = model.ModelName ?? string.Empty;
            originalDescription = model.Description ?? string.Empty;
            // Null is replaced first because the setters call Trim on the value.
            Name = model.ModelName ?? string.Empty;
            Description = model.Description ?? string.Empty;
            var lifeCycleStateChange = GetLifeCycleStateChange(model);
            // Release notes come from the first state change recorded for the model's revision.
            ReleaseNotes = lifeCycleStateChange.GetNote();
        }

        private IULB_LifeCycleStateChange GetLifeCycleStateChange(ModelChoiceModel model)
        {
            // Find release note for the model.
            IEDMS_Vault vault = model.Vault;
            string itemRevGuid = model.RevisionGuid;
            IEDM_AsyncCallback callback = null; // Optional callback, can be used with EventTriggeredAsyncCallback when asynchronous function should be called instead of this function.
            IEDM_AsyncContext context = null;   // Optional context, can be used with EventTriggeredAsyncCallback when asynchronous function should be called instead of this function.
            // No callback or context is given, so the request runs synchronously with the Plain
            // flag.
            TEDMS_VaultFlagSet flagSet = new TEDMS_VaultFlagSet
            {
                TEDMS_VaultFlag.TEDMS_VaultFlag_Plain   // This flag should be set when a synchronous request is used.
            };

            // Get the state change that express the release to the current revision.
            IULB_LifeCycleStateChangesResult result = vault.GetStateChangesForItemRevision(itemRevGuid, flagSet, callback, context);
            IULB_LifeCycleStateChange lifeCycleChange = result.GetFirstLifeCycleStateChange();
            return lifeCycleChange;
        }

        public string Title { get; }

        public string Name
        {
            get => name;
            // Values are trimmed before storing, so assigning null throws.
            set => Set(ref name, value.Trim());
        }

        public string Description
        {
            get => description;
            set => Set(ref description, value.Trim());
        }

        public string ReleaseNotes { get; }

        public bool IsNameChanged => originalName != Name;

        public bool IsDescriptionChanged => originalDescription != Description;

        /// <summary>
        /// Accepting is allowed only when the trimmed name or description differs from its
        /// original.
        /// </summary>
        public bool CanAccept()
        {
            return IsNameChanged || IsDescriptionChanged;
        }
    }
}
