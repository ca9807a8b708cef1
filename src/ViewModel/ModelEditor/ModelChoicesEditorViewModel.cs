/*
 * Drives a paged grid of model choices for one component, with a trailing add tile, and handles
 * dragging revisions onto it. Reload rebuilds the placeholder collection from the component model.
 * A filtered collection view then shows only the page chosen through ModelRow. The add and remove
 * paths keep the collection, the view, the grid-size properties and the messenger notifications in
 * step, while the model's delete event removes the view models of deleted choices. Drag-over and
 * drop share one validation routine, which gathers supported revisions and decides whether they
 * replace the model under the cursor or are added as new models.
 */
using Altium.Controls.Wpf;
using DevExpress.Mvvm;
using DXP;
using EDP;
using SCH;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.ModelChoices;
using SingleComponentEditor.Model.ModelChoices.Collections;
using SingleComponentEditor.ViewModel.Messages;
using SingleComponentEditor.ViewModel.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace SingleComponentEditor.ViewModel.ModelEditor
{
    /// <summary>
    /// Placeholder order matters: model editors come first, and Reload and AddModelPlaceholder keep
    /// AddModelViewModel as the last entry.
    /// </summary>
    internal class ModelChoicesEditorViewModel : ViewModelBase
    {
        private readonly IMessenger mvvmMessenger;
        private readonly ComponentModel model;

        /// <summary>
        /// One page of the grid holds defaultModelRows * (defaultModelColumns + 1) = 3 * 2 = 6
        /// placeholders. The filter and ExtraModelRows both use this product.
        /// </summary>
        private const int defaultModelRows = 3;
        private const int defaultModelColumns = 1;

        /// <summary>
        /// Leaves the messenger, the model, the view, SelectionManager and AddModelViewModel null.
        /// </summary>
        public ModelChoicesEditorViewModel()
        { }

        public ModelChoicesEditorViewModel(IMessenger messenger, ComponentModel model)
        {
            mvvmMessenger = messenger;
            this.model = model;

            // The handler removes and disposes the view models of a choice the model is about to
            // delete. This is how RemoveModelPlaceholder's entry leaves the collection.
            model.BeforeModelChoiceDeleteEvent += OnBeforeModelChoiceDelete;

            // The default view is taken once here. Reload and the add and remove paths call
            // Refresh on it so the page filter is applied again after the collection or
            // topModelRow changes.
            ModelChoicePlaceholdersView =
                CollectionViewSource.GetDefaultView(ModelChoicePlaceholders);
            ModelChoicePlaceholdersView.Filter = OnModelChoicesFilter;

            SelectionManager = new ModelEditorSelectionManager();

            // The add tile shares the messenger, model and selection manager with the model
            // editors created in Reload.
            AddModelViewModel = new AddModelViewModel(mvvmMessenger, model, SelectionManager);
        }

        private IModelEditorService ModelEditorService => GetService<IModelEditorService>();

        public ObservableCollectionEx<IModelEditorViewModel> ModelChoicePlaceholders { get; } =
                new();

        public IModelEditorSelectionManager SelectionManager { get; }

        /// <summary>
        /// Maps an item GUID to whether that item can be updated. It is keyed by GUID alone, not by
        /// vault. CanUpdateItem and FillCanUpdateCache write entries, and nothing here removes
        /// them.
        /// </summary>
        private readonly Dictionary<string, bool> canUpdateItems = new();

        public ICollectionView ModelChoicePlaceholdersView { get; }

        public IEnumerable<ModelEditorViewModel> ModelChoices =>
            ModelChoicePlaceholders.OfType<ModelEditorViewModel>();

        public AddModelViewModel AddModelViewModel { get; }

        public bool IsHarnessLibrarySupported => EDP.Utils.IsHarnessLibrarySupported(model.Vault);

        /// <summary>
        /// Counts pages beyond the first, at 6 placeholders per page. For example, 7 placeholders
        /// give (7 - 1) / 6 = 1, while 6 give 5 / 6 = 0.
        /// </summary>
        public int ExtraModelRows =>
            Math.Max((ModelChoicePlaceholders.Count - 1) / (defaultModelRows * (defaultModelColumns + 1)), 0);

        public bool HasExtraModelRows => ExtraModelRows > 0;

        private double modelRow;

        /// <summary>
        /// The bound scroll position. The setter ignores equal values, and only a change in the
        /// rounded row moves the page, so 0.8 and 1.2 both show page 1.
        /// </summary>
        public double ModelRow
        {
            get => modelRow;
            set
            {
                if (modelRow == value)
                {
                    return;
                }

                modelRow = value;
                ScrollModelsTo(modelRow);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Visible rows are capped at 3, so 2 placeholders give 2 rows and 10 give 3.
        /// </summary>
        public int VisibleModelRows => Math.Min(ModelChoicePlaceholders.Count, defaultModelRows);

        /// <summary>
        /// A second column appears once there are more than 3 placeholders: 3 give 1 column, 4 give
        /// 2.
        /// </summary>
        public int VisibleModelColumns =>
            ModelChoicePlaceholders.Count <= defaultModelRows ? defaultModelColumns : defaultModelColumns + 1;

        public bool HaveExtraColumns => VisibleModelColumns > defaultModelColumns;

        /// <summary>
        /// Rebuilds the placeholders from scratch. The old model editors are disposed and the
        /// selection listeners cleared before new editors are created.
        /// </summary>
        internal void Reload()
        {
            DisposeModelChoices();

            // Choices without a model link get no tile. OrderBy on !IsSystemModel puts false
            // first, so system models lead. ToArray fixes the list for both the loop and
            // FillCanUpdateCache.
            var choices = model.ModelChoices
                .Where(mc => mc.ModelLink != null)
                .OrderBy(mc => !mc.IsSystemModel)
                .ToArray();

            // The refill runs inside the collection's suppression block, and the view is refreshed
            // explicitly once it ends.
            using (ModelChoicePlaceholders.DeclareSuppressChangeEventsBlock())
            {
                ModelChoicePlaceholders.Clear();
                foreach (var choice in choices)
                {
                    ModelChoicePlaceholders.Add(new ModelEditorViewModel(mvvmMessenger, choice,
                        SelectionManager));
                }

                // The add tile goes last, because AddModelPlaceholder inserts new editors just
                // before it.
                ModelChoicePlaceholders.Add(AddModelViewModel);
            }

            // Fills the update-permission cache with one batched lookup per vault for the loaded
            // choices.
            FillCanUpdateCache(choices);

            ModelChoicePlaceholdersView.Refresh();
            RefreshModelChoicesGridProperties();
        }

        /// <summary>
        /// ModelChoices skips the add tile, so only model editors are disposed. Every selection
        /// listener is dropped afterwards.
        /// </summary>
        internal void DisposeModelChoices()
        {
            foreach (var viewModel in ModelChoices)
            {
                viewModel.Dispose();
            }

            SelectionManager.Reset();
        }

        /// <summary>
        /// Clears pin selection first, then inserts the new editor before the trailing add tile.
        /// After the view and grid properties are refreshed, it asks through the messenger for
        /// focus to move to the editor.
        /// </summary>
        internal void AddModelPlaceholder(ModelEditorViewModel modelChoice)
        {
            SelectionManager.ClearPinSelection();
            ModelChoicePlaceholders.Insert(ModelChoicePlaceholders.Count - 1, modelChoice);
            modelChoice.UpdatePreview();
            mvvmMessenger.Send(new DocumentTreeChangedMessage());
            ModelChoicePlaceholdersView.Refresh();
            RefreshModelChoicesGridProperties();
            mvvmMessenger.Send(new SetFocusToEditorMessage());
        }

        private void OnBeforeModelChoiceDelete(object sender,
            ModelChoiceModel modelChoiceModel)
        {
            // ToList takes a snapshot because the loop removes from the same collection it
            // filters. Choices are matched by reference.
            foreach (var viewModel in ModelChoices.Where(viewModel =>
                         viewModel.ModelChoiceModel == modelChoiceModel).ToList())
            {
                ModelChoicePlaceholders.Remove(viewModel);
                viewModel.Dispose();
            }
        }

        /// <summary>
        /// Only tells the model to remove the choice. The placeholder leaves the collection through
        /// OnBeforeModelChoiceDelete when the model raises its delete event; the view and grid
        /// properties are refreshed here afterwards.
        /// </summary>
        internal void RemoveModelPlaceholder(ModelEditorViewModel modelChoiceViewModel)
        {
            model.RemoveModelChoice(modelChoiceViewModel.ModelChoiceModel);
            mvvmMessenger.Send(new DocumentTreeChangedMessage());
            ModelChoicePlaceholdersView.Refresh();
            RefreshModelChoicesGridProperties();
            mvvmMessenger.Send(new SetFocusToEditorMessage());
        }

        internal void OnDragOver(IDragDropObject argDragDropInfo)
        {
            // The cursor starts as no-drop, but it is set only when validation succeeds; on
            // failure this method leaves the cursor untouched.
            var cursorIndex = CursorIndex.eCursor_No;
            if (TryGetSupportedRevisionsForDragDrop(argDragDropInfo, out var targetModelEditor,
                    out _, out var revisions, out _))
            {
                // Over an existing model, validation has already guaranteed a revision of the same
                // content type, so the single-item drag cursor is shown.
                if (targetModelEditor is ModelEditorViewModel)
                {
                    cursorIndex = CursorIndex.eCursor_Drag;
                }
                else
                {
                    // Over the add tile, revisions of this fixed content type are counted apart.
                    // When HasModelKind("SCHLIB") is false, the first of them stays in the count
                    // and the rest are removed. Example: three revisions, two of them matching,
                    // give a count of 1 and Drag when that kind is present, or 2 and MultiDrag
                    // when it is absent.
                    var uleModels = revisions.Where(rev =>
                        "CB22DA24-E317-11DF-B822-12313F0024A2".Equals(rev.GetContentTypeGUID(),
                            StringComparison.OrdinalIgnoreCase));
                    if (!AddModelViewModel.HasModelKind("SCHLIB"))
                    {
                        uleModels = uleModels.Skip(1);
                    }

                    if (uleModels.Any())
                    {
                        revisions = revisions.Except(uleModels).ToList();
                    }

                    // When no revisions remain, the cursor stays no-drop.
                    if (revisions.Count == 1)
                    {
                        cursorIndex = CursorIndex.eCursor_Drag;
                    }
                    else if (revisions.Count > 1)
                    {
                        cursorIndex = CursorIndex.eCursor_MultiDrag;
                    }
                }

                SetCursor(argDragDropInfo, cursorIndex);
            }
        }

        /// <summary>
        /// Passes the same enum value both as an int index and as a uint cursor.
        /// </summary>
        private static void SetCursor(IDragDropObject argDragDropInfo, CursorIndex cursorIndex)
        {
            argDragDropInfo.SetCursorIndex((int)cursorIndex);
            argDragDropInfo.SetCursor((uint)cursorIndex);
        }

        internal void OnDragDrop(IDragDropObject argDragDropInfo)
        {
            // The wait cursor stays on for the whole validation and model update. Drop repeats the
            // drag-over validation instead of reusing its result.
            using (new WaitCursor())
            {
                if (!TryGetSupportedRevisionsForDragDrop(argDragDropInfo, out var targetModelEditor,
                        out var targetContentType, out var revisions, out var vaultGuid))
                {
                    return;
                }

                // Validation returns true for a model target only if some revision matches
                // targetContentType, so First finds a match here.
                if (targetModelEditor is ModelEditorViewModel)
                {
                    // We were dragging over some model, replace it
                    var rev = revisions.First(rev => string.Equals(rev.GetContentTypeGUID(),
                        targetContentType, StringComparison.OrdinalIgnoreCase));

                    ((ModelEditorViewModel)targetModelEditor).ReplaceModelCore(vaultGuid,
                        rev.GetItemGUID(), rev.GetGUID());
                }
                else if (targetModelEditor is AddModelViewModel)
                {
                    // We were dragging over the image preview, add new models
                    foreach (var rev in revisions)
                    {
                        // A dropped revision is added only if the add tile accepts its kind;
                        // rejected revisions are skipped silently.
                        var modelKind = ModelHelper.GetModelKind(rev.GetContentTypeGUID());
                        if (AddModelViewModel.CanAddModel(modelKind))
                        {
                            AddModelViewModel.AddExistingModelCore(modelKind, vaultGuid, rev.GetGUID());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a single revision from a server-model drag object. Any exception while reading
        /// turns into false.
        /// </summary>
        private static bool TryGetRevisionFromServiceModel(IDragDropObject dragDropInfo,
            out string vaultGuid, out IULB_ItemRevision revision)
        {
            vaultGuid = null;
            revision = null;

            try
            {
                if (dragDropInfo is not IDragDropServerModel vaultObject)
                {
                    return false;
                }

                vaultGuid = vaultObject.GetVaultGUID();
                revision = (IULB_ItemRevision)vaultObject.Internal_GetRevision();

                return revision != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Works like the server-model reader, but for a vault selection that can carry several
        /// revisions.
        /// </summary>
        private static bool TryGetRevisionsFromVaultObject(IDragDropObject dragDropObject,
            out string vaultGuid, out IEnumerable<IULB_ItemRevision> revisions)
        {
            vaultGuid = null;
            revisions = null;

            try
            {
                if (dragDropObject is not IDragDropVaultObject vaultObject)
                {
                    return false;
                }

                vaultGuid = vaultObject.GetVaultGUID();
                revisions = IDragDropVaultObjectHelper.GetSelectedRevisions(vaultObject).AsEnumerable<IULB_ItemRevision>();

                return revisions != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shared by drag-over and drop. Gathers supported revisions from a vault selection, or
        /// else from one server-model revision. Then it finds the editor under the cursor and
        /// checks that this target can take them.
        /// </summary>
        private bool TryGetSupportedRevisionsForDragDrop(IDragDropObject dragDropInfo,
            out IModelEditorViewModel targetModelEditor, out string targetContentType,
            out List<IULB_ItemRevision> revisions, out string vaultGuid)
        {
            vaultGuid = null;
            targetModelEditor = null;
            revisions = new List<IULB_ItemRevision>();
            targetContentType = string.Empty;

            // If the drag object is neither kind, returns false without looking up a target.
            if (TryGetRevisionsFromVaultObject(dragDropInfo, out vaultGuid, out var vaultRevisions))
            {
                revisions.AddRange(vaultRevisions.Where(revision =>
                    ModelHelper.SupportedContentTypes.Contains(revision.GetContentTypeGUID())));
            }
            else if (TryGetRevisionFromServiceModel(dragDropInfo, out vaultGuid, out var serviceRevision))
            {
                if (ModelHelper.SupportedContentTypes.Contains(serviceRevision.GetContentTypeGUID()))
                {
                    revisions.Add(serviceRevision);
                }
            }
            else
            {
                return false;
            }

            targetModelEditor = ModelEditorService.GetEditorUnderCursor();

            // Fails if no editor is under the cursor or no revision had a supported content type.
            if (targetModelEditor == null || !revisions.Any())
            {
                return false;
            }

            // A model editor target supplies the content type GUID of its model kind; for the add
            // tile the value stays empty.
            if (targetModelEditor is ModelEditorViewModel)
            {
                targetContentType = ModelHelper
                    .GetModelHelper(((ModelEditorViewModel)targetModelEditor).ModelKind)
                    .ContentTypeGuid;
            }

            // Out parameters cannot be captured by a lambda, so the value is copied to a local
            // first.
            var targetContentTypeGuid = targetContentType;

            // The add tile accepts any supported revision. A model editor needs at least one
            // revision of its own content type, compared case-insensitively.
            return targetModelEditor is AddModelViewModel ||
                   revisions.Any(rev =>
                       string.Equals(rev.GetContentTypeGUID(), targetContentTypeGuid,
                           StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Passes only placeholders on the current page; with 6 per page and topModelRow 1, indexes
        /// 6 to 11 pass.
        /// </summary>
        private bool OnModelChoicesFilter(object item)
        {
            var modelChoice = (IModelEditorViewModel)item;
            if (modelChoice == null)
            {
                return false;
            }

            var modelChoiceIndex = ModelChoicePlaceholders.IndexOf(modelChoice);
            var visibleItemCount = defaultModelRows * (defaultModelColumns + 1);

            return modelChoiceIndex >= topModelRow * visibleItemCount &&
                modelChoiceIndex < (topModelRow + 1) * visibleItemCount;
        }

        /// <summary>
        /// Zero-based page index used by the filter, changed only through ScrollModelsTo.
        /// </summary>
        private int topModelRow;
        private void ScrollModelsTo(double value)
        {
            // Rounds the scroll value to a whole page and refreshes the view only when that page
            // changes.
            var row = (int)Math.Round(value);
            if (row != topModelRow)
            {
                topModelRow = row;
                ModelChoicePlaceholdersView.Refresh();
            }
        }

        /// <summary>
        /// All of these properties depend on the placeholder count, so they are raised again after
        /// every add, remove or reload.
        /// </summary>
        private void RefreshModelChoicesGridProperties()
        {
            RaisePropertiesChanged(new[]
            {
                nameof(ExtraModelRows),
                nameof(HasExtraModelRows),
                nameof(VisibleModelRows),
                nameof(VisibleModelColumns),
                nameof(HaveExtraColumns)
            });
        }

        /// <summary>
        /// Returns false for a null vault or an empty GUID. Otherwise a cached answer wins. On a
        /// miss, the vault is queried once and the result is cached, including false when the item
        /// is not found.
        /// </summary>
        public bool CanUpdateItem(IEDMS_Vault vault, string itemGuid)
        {
            if (vault is null || string.IsNullOrEmpty(itemGuid))
            {
                return false;
            }

            if (canUpdateItems.TryGetValue(itemGuid, out var canUpdate))
            {
                return canUpdate;
            }

            var canUpdateItem = VaultHelper.TryGetItemByGuid(vault, itemGuid, false, out var item) && item.GetCanUpdate();
            canUpdateItems[itemGuid] = canUpdateItem;
            return canUpdateItem;
        }

        /// <summary>
        /// Groups choices by vault so each vault gets one batched lookup. Choices without a vault
        /// or an item GUID are skipped.
        /// </summary>
        private void FillCanUpdateCache(IEnumerable<ModelChoiceModel> modelChoices)
        {
            var vaultGroups = modelChoices
                .Where(modelChoice => modelChoice.Vault != null)
                .GroupBy(modelChoice => modelChoice.Vault);

            foreach (var vaultGroup in vaultGroups)
            {
                var vault = vaultGroup.Key;

                var itemGuids = vaultGroup
                    .Select(modelChoice => modelChoice.ItemGuid)
                    .Where(guid => !string.IsNullOrEmpty(guid));

                var items = VaultHelper.GetItemsByGuid(vault, itemGuids, false);

                foreach (var item in items)
                {
                    // Results are keyed by the GUID the vault returns and overwrite any earlier
                    // entry.
                    canUpdateItems[item.GetGUID()] = item.GetCanUpdate();
                }
            }
        }
    }
}
