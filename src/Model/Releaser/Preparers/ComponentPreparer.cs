/*
 * Builds the release script for one component. It validates the parameters and gets the revision
 * and release notes from an async worker, possibly through a dialog. It then fills a script
 * directive with the component item, its revision, an optional template link, the datasheet link
 * changes and one revision link per model. The directive and a snapshot of the component file are
 * then handed to the interaction service. Afterwards it assigns type tags, adds an acquisition
 * pointer when the component has a source, and updates affected model revisions. A progress dialog
 * stays open for all steps after revision creation, and the snapshot folder is deleted even when
 * preparation fails.
 */
using SingleComponentEditor.Infrastructure.Exceptions;
using SingleComponentEditor.Infrastructure.Managers;
using SingleComponentEditor.Model.ModelChoices;
using SingleComponentEditor.Model.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Infra = SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.Model.Releaser.Preparers
{
	internal class ComponentPreparer : PreparerBase
	{
		/// <summary>
		/// Takes the model name and a reason; used both when wrapping a model failure and when a
		/// model state is not recognised.
		/// </summary>
		private const string ModelReleaseErrorMessage = "Model \"{0}\" can not be released: {1}.";

		private readonly IReleasableComponent componentModel;
		private readonly string componentGuid;
		private readonly AffectedComponentsCollector affectedComponentsCollector;
		private readonly Infra.Interfaces.IHridGeneratorService hridGeneratorService;
		private readonly Infra.Helpers.Benchmark benchmark;
		private readonly Infra.Interfaces.IDialogsService dialogsService;
		private readonly bool silentMode;

		public ComponentPreparer(IReleasableComponent componentModel, string componentGuid,
			AffectedComponentsCollector affectedComponentsCollector, Infra.Interfaces.ISingleComponentLibrary component,
			Infra.Interfaces.ILifeCycleDefinitionManager lifeCycleDefinitionManager,
			Infra.Interfaces.IRevisionNamingSchemeManager revisionNamingSchemeManager,
			Infra.Interfaces.IReleaseInteractionService interactionService, Dispatcher dispatcher,
			Infra.Interfaces.IHridGeneratorService hridGeneratorService, Infra.Helpers.Benchmark benchmark,
			Infra.Interfaces.IDialogsService dialogsService, bool silentMode)
			: base(component, lifeCycleDefinitionManager, revisionNamingSchemeManager, interactionService, dispatcher)
		{
			this.componentModel = componentModel;
			this.componentGuid = componentGuid;
			this.affectedComponentsCollector = affectedComponentsCollector;
			this.hridGeneratorService = hridGeneratorService;
			this.benchmark = benchmark;
			this.dialogsService = dialogsService;
			this.silentMode = silentMode;
		}

		/// <summary>
		/// Null until PrepareScript has waited on the worker for the revision.
		/// </summary>
		public DXP.IULB_ItemRevision ItemRevision { get; private set; }

		public override void PrepareScript(DXP.IEDM_Script script)
		{
			ValidateParameters();

			// Runs before the progress dialog is shown, since it may open the release notes
			// dialog; it throws OperationCanceledException when the worker yields no revision.
			var worker = CreateRevision(benchmark, out var releaseNotes, out var keepLifecycleState);

			try
			{
				dialogsService.StartLoadingProgressDialog("Prepare", "Release data preparation in progress");

				if (keepLifecycleState)
				{
					script.AddOption("KeepLifecycleState");
				}

				// Must come before the directive is built: it may repoint
				// Component.VaultFolderGuid, which CreateComponentItem reads.
				CreateComponentFolderIfRequired(script);

				ItemRevision = worker.WaitRevision();

				// No existing revision gives Action_New; an existing one gives Action_SkipRevision
				// when the worker reports reusing it, otherwise Action_NewRevision.
				var directive = new ScriptDirective(Component.Vault)
				{
					Action = Component.HasRevision
						? worker.WaitIsUseExistingRevision()
							? DXP.TScriptAction.Action_SkipRevision
							: DXP.TScriptAction.Action_NewRevision
						: DXP.TScriptAction.Action_New,
					Item = CreateComponentItem(),
					Revision = ItemRevision,
					ReleaseNotes = releaseNotes,
				};

				if (!string.IsNullOrEmpty(Component.TemplateRevisionGuid))
				{
					directive.RevisionLinks.Add(CreateComponentTemplateRevisionLink(directive.Revision));
				}

				ProcessDatasheets(worker, directive, script);

				var snapshotManager = new SnapshotManager(Component.ComponentDir);

				snapshotManager.CreateFolder();

				try
				{
					// Model revision links are added to the directive here, before the directive
					// is handed to PrepareScriptByReleaseManager below.
					ProcessModelChoices(directive, script, snapshotManager);

					using (Infra.Helpers.MonitorHelper.TrackPerformance("SCE.Preparer.PrepareComponentData"))
					{
						var componentSnapshotPath = snapshotManager.MakeSnapshot(Component.FilePath);

						// A false return is turned into a ReleaseOperationException carrying the
						// reported error text.
						if (!InteractionService.PrepareScriptByReleaseManager(directive, componentSnapshotPath, "CmpLib", script, out var error))
						{
							throw new ReleaseOperationException("Cannot prepare script: " + error);
						}
					}
				}
				finally
				{
					snapshotManager.DeleteFolder();
				}

				AssignItemTags(script);

				CheckAddAcquisitionPointer(script, ItemRevision);

				// The collector is filled by the ModelRevisionPreparer instances created in
				// ProcessModelChoices, so this has to run after the models are processed.
				UpdateAffectedComponents(script);
			}
			finally
			{
				dialogsService.StopLoadingProgressDialog();
			}
		}

		/// <summary>
		/// Rejects a parameter whose name is null or empty before any worker, dialog or vault work
		/// starts.
		/// </summary>
		private void ValidateParameters()
		{
			if (componentModel.Parameters.Any(p => string.IsNullOrEmpty(p.Name)))
			{
				throw new ValidateDataException("Component has a parameter without name specified.");
			}
		}

		private void ProcessModelChoices(ScriptDirective directive, DXP.IEDM_Script script, ISnapshotManager snapshotManager)
		{
			var footprintIndex = 0;
			var modelKindToDefaultFolder = EnsureModelFolders(script);
			var modelKindToItemHridGenerator = EnsureHridGenerators(Component.Vault, modelKindToDefaultFolder);
			// Only choices with a ModelLink are released. Ordering by !IsSystemModel puts system
			// models first, because false sorts before true; the order within each group is kept.
			var modelChoices = componentModel.ModelChoices
				.Where(mc => mc.ModelLink != null)
				.OrderBy(mc => !mc.IsSystemModel)
				.ToArray();
			// All preparers are created up front so that the number of new items per model kind is
			// known before any of them runs.
			var modelPreparers = modelChoices
				.ToDictionary(
					modelChoice => modelChoice,
					modelChoice => CreateModelPreparer(snapshotManager, modelChoice, modelKindToDefaultFolder, modelKindToItemHridGenerator));

			// Reserves HRIDs in one batch per kind. For example, three never-released choices of
			// one kind give PrepareMultipleItemHrids(3); a kind with no ModelItemPreparer gets no
			// call.
			foreach (var pair in modelKindToItemHridGenerator.ToList())
			{
				var modelKind = pair.Key;
				var itemHridGenerator = pair.Value;
				var modelCount = modelChoices.Count(model => model.ModelKind == modelKind && modelPreparers[model] is ModelItemPreparer);
				if (modelCount > 0)
				{
					using (Infra.Helpers.MonitorHelper.TrackPerformance("SCE.GenerateItemHRIDs"))
					{
						itemHridGenerator.PrepareMultipleItemHrids(modelCount);
					}
				}
			}

			using (Infra.Helpers.MonitorHelper.TrackPerformance("SCE.Preparer.PrepareModelsData"))
			{
				foreach (var modelChoice in modelChoices)
				{
					try
					{
						var modelPreparer = modelPreparers[modelChoice];

						modelPreparer.PrepareScript(script);

						// footprintIndex is passed by reference, so its value carries over from
						// one model's link to the next.
						var modelLink = modelPreparer.CreateItemRevisionLink(directive.Revision, ref footprintIndex);

						directive.RevisionLinks.Add(modelLink);

						// Clears this model's snapshots before the next model is prepared; on
						// failure this is skipped, and the folder is deleted by the caller's
						// finally.
						snapshotManager.EmptyFolder();
					}
					catch (Exception ex)
					{
						var message = string.Format(ModelReleaseErrorMessage, modelChoice.Name, ex.Message);
	
						switch (ex)
						{
							case ServerException _:
								throw new ServerException(message, ex);
							case VaultException _:
								throw new VaultException(message, ex);
							case ReleaseOperationException _:
								throw new ReleaseOperationException(message, ex);
							default:
								throw new ClientException(message, ex);
						}
					}
				}
			}
		}

		private ModelPreparerBase CreateModelPreparer(ISnapshotManager snapshotManager, IModelChoiceModel modelChoice,
			IDictionary<string, DXP.IULB_Folder> modelKindToDefaultFolder, IDictionary<string, ItemHridGenerator> modelKindToItemHridGenerator)
		{
			// InVault only links to the model, DownloadedFromVault releases a new revision and
			// reports to the collector, and NeverReleased creates a new item.
			switch (modelChoice.State)
			{
				case ModelState.InVault:
					return new ModelOnlyLinkPreparer(
						modelChoice, Component, LifeCycleDefinitionManager, RevisionNamingSchemeManager, snapshotManager,
						InteractionService, Dispatcher);

				case ModelState.DownloadedFromVault:
					return new ModelRevisionPreparer(
						modelChoice, affectedComponentsCollector, Component, LifeCycleDefinitionManager,
						RevisionNamingSchemeManager, snapshotManager, InteractionService, Dispatcher, hridGeneratorService);

				case ModelState.NeverReleased:
					// An explicit FolderGuid wins; otherwise the default folder for the kind is
					// taken from the map built by EnsureModelFolders.
					var folder = string.IsNullOrEmpty(modelChoice.FolderGuid)
						? modelKindToDefaultFolder[modelChoice.ModelKind]
						: DXP.IEDMS_VaultHelper.FolderByGUID(modelChoice.Vault, modelChoice.FolderGuid);
					return new ModelItemPreparer(
						modelChoice, folder, Component, LifeCycleDefinitionManager, RevisionNamingSchemeManager, snapshotManager,
						InteractionService, Dispatcher, modelKindToItemHridGenerator);
				default:
					throw new ReleaseOperationException(string.Format(ModelReleaseErrorMessage, modelChoice.Name, "Invalid model state."));
			}
		}

		/// <summary>
		/// Resolves one default target folder per model kind, for unreleased linked choices that
		/// have no folder of their own, and queues any folders that do not exist yet on the script.
		/// </summary>
		private Dictionary<string, DXP.IULB_Folder> EnsureModelFolders(DXP.IEDM_Script script)
		{
			var result = new Dictionary<string, DXP.IULB_Folder>();
			var allMissingFolders = new Dictionary<string, DXP.IULB_Folder>();
			FolderWithPath modelRootTargetFolder = null;

			foreach (var modelKind in componentModel.ModelChoices
				.Where(mc => mc.ModelLink != null && !mc.IsReleased && string.IsNullOrEmpty(mc.FolderGuid))
				.Select(mc => mc.ModelKind)
				.Distinct())
			{
				var modelHelper = SingleComponentEditor.Model.ModelChoices.ModelHelper.GetModelHelper(modelKind);

				FolderWithPath defaultTargetFolder;
				List<FolderWithPath> missingFoldersForKind;

				// When the kind has a default path, the folders along it are resolved or prepared.
				// The shared allMissingFolders map is passed in, so folders already queued for an
				// earlier kind are known to the call.
				if (modelHelper.TryGetDefaultFolderPath(out var folderPath))
				{
					var folders = VaultHelper.EnsureFolders(Component.Vault, folderPath, allMissingFolders);
					if (!string.IsNullOrEmpty(folders.PathWithInsufficientPermissions))
					{
						// Stops the whole release if any folder on the path is not writable.
						throw new ReleaseOperationException($"No write permissions to folder \"{folders.PathWithInsufficientPermissions}\". Please add permissions and repeat save to Server.");
					}
					defaultTargetFolder = folders.TargetFolder;
					missingFoldersForKind = folders.MissingFolders;
					defaultTargetFolder.Folder.SetFolderTypeGUID(modelHelper.FolderTypeGuid);
				}
				else
				{
					missingFoldersForKind = new List<FolderWithPath>();

					// Kinds without a default path all share one "Models" folder under the
					// component's folder; it is looked up, or created, only once and then cached.
					if (modelRootTargetFolder == null)
					{
						var modelRootFolder = DXP.IEDMS_VaultHelper.FolderByHRID(Component.Vault, "Models", Component.VaultFolderGuid);
						var isModelRootFolderNew = false;
						if (modelRootFolder == null)
						{
							modelRootFolder = VaultHelper.NewFolder(Component.Vault, "Models", Component.VaultFolderGuid);
							isModelRootFolderNew = true;
						}

						modelRootTargetFolder = new FolderWithPath(modelRootFolder, VaultHelper.GetFullPath(Component.Vault, modelRootFolder));

						// A newly created Models folder is queued only if its path is not already
						// in allMissingFolders.
						if (isModelRootFolderNew && !allMissingFolders.ContainsKey(modelRootTargetFolder.Path))
						{
							missingFoldersForKind.Add(modelRootTargetFolder);
						}
					}

					defaultTargetFolder = modelRootTargetFolder;
				}

				// Each queued folder is added to the script and recorded by path, so later kinds
				// see it as already pending.
				foreach (var folder in missingFoldersForKind)
				{
					script.AddFolder(folder.Folder);
					allMissingFolders[folder.Path] = folder.Folder;
				}

				result[modelKind] = defaultTargetFolder.Folder;
			}

			return result;
		}

		/// <summary>
		/// Creates one HRID generator per kind that has a default folder. Kinds whose choices all
		/// have their own FolderGuid get no generator and are skipped by the batch reservation.
		/// </summary>
		private Dictionary<string, ItemHridGenerator> EnsureHridGenerators(DXP.IEDMS_Vault vault, IDictionary<string, DXP.IULB_Folder> modelKindToDefaultFolder)
		{
			var result = new Dictionary<string, ItemHridGenerator>();

			foreach (var modelKind in modelKindToDefaultFolder.Keys)
			{
				var folder = modelKindToDefaultFolder[modelKind];

				var contentTypeGuid = SingleComponentEditor.Model.ModelChoices.ModelHelper.GetModelHelper(modelKind).ContentTypeGuid;

				result[modelKind] = new ItemHridGenerator(vault, contentTypeGuid, folder);
			}

			return result;
		}

		/// <summary>
		/// Brings the component's datasheet links in line with the model. Example: existing links
		/// to A and B with datasheets A and C reuses A, adds a link to C and deletes the link to B.
		/// </summary>
		private void ProcessDatasheets(PreparerAsyncWorker worker, ScriptDirective directive, DXP.IEDM_Script script)
		{
			var existingLinks = worker.WaitDatasheetLinks();
			var reusedLinkDatasheetsGuids = new List<string>();
			var newLinks = new List<DXP.IULB_ItemLink>();
			var datasheetFolder = worker.WaitDataSheetFolder();

			foreach (var datasheetModel in componentModel.Datasheets)
			{
				var preparer = new DatasheetPreparer(
					datasheetModel, datasheetFolder, Component, LifeCycleDefinitionManager, RevisionNamingSchemeManager, InteractionService,
					Dispatcher);

				// Only unreleased datasheets are prepared. The folder they end up with is carried
				// forward, so a folder created for one datasheet is reused by the next.
				if (!datasheetModel.IsReleased)
				{
					preparer.PrepareScript(script);

					datasheetFolder = preparer.DatasheetFolder;
				}

				var datasheetGuid = datasheetModel.ItemGuid;

				// A link is reused only when it points from this component to the datasheet's
				// item.
				if (existingLinks.Any(itemLink => itemLink.GetChildItemGUID() == datasheetGuid && itemLink.GetParentItemGUID() == componentGuid))
				{
					reusedLinkDatasheetsGuids.Add(datasheetGuid);
				}
				else
				{
					newLinks.Add(preparer.CreateItemLink(componentGuid));
				}
			}

			var deleteLinks = new List<DXP.IULB_ItemLink>();

			foreach (var datasheetLink in existingLinks)
			{
				if (!reusedLinkDatasheetsGuids.Any(datasheetGuid => datasheetLink.GetChildItemGUID() == datasheetGuid
					&& datasheetLink.GetParentItemGUID() == componentGuid))
				{
					// A deletion needs only the link's GUID, so a bare link object carrying just
					// that GUID is built.
					var itemLink = DXP.IEDMS_VaultHelper.CreateItemLink(Component.Vault);
					itemLink.SetGUID(datasheetLink.GetGUID());
					deleteLinks.Add(itemLink);
				}
			}

			foreach (var newLink in newLinks)
			{
				DXP.IScriptDirectiveHelper.GetAddItemLinks(directive).Add(newLink);
			}

			foreach (var deleteLink in deleteLinks)
			{
				DXP.IScriptDirectiveHelper.GetDeleteItemLinks(directive).Add(deleteLink);
			}
		}

		private void AssignItemTags(DXP.IEDM_Script script)
		{
			// Adds one tag per component type GUID and assigns them all in a single call; with no
			// types, an empty list is assigned.
			var tags = DXP.IEDMS_VaultHelper.CreateInterfaceList(Component.Vault);
			foreach (var typeGuid in Component.ComponentTypeGuids)
			{
				var itemTag = DXP.IEDMS_VaultHelper.CreateItemTag(Component.Vault);
				itemTag.SetItemGUID(componentGuid);
				itemTag.SetTagGUID(typeGuid);
				tags.Add(itemTag);
			}
			script.AssignItemTags(tags);
		}

		private void CheckAddAcquisitionPointer(DXP.IEDM_Script script, DXP.IULB_ItemRevision itemRevision)
		{
			// A pointer is added only when both the source vault GUID and the source revision GUID
			// are present; it goes from the new revision to the source revision.
			if (string.IsNullOrEmpty(Component.Component.GetSourceVaultGUID()) ||
				string.IsNullOrEmpty(Component.Component.GetSourceRevisionGUID()))
			{
				return;
			}

			AddAcquisitionPointer(Component.Vault, itemRevision.GetGUID(), Component.Component.GetSourceRevisionGUID(), Component.Component.GetSourceVaultGUID(),
				6,
				script);
		}

		private void UpdateAffectedComponents(DXP.IEDM_Script script)
		{
			foreach (var affectedModelRevisionGuid in affectedComponentsCollector.ModelRevisionGuids)
			{
				script.UpdateModelToLatestEx(affectedModelRevisionGuid, true);
			}
		}

		private PreparerAsyncWorker CreateRevision(Infra.Helpers.Benchmark benchmark, out string releaseNotes, out bool keepLifecycleState)
		{
			// The worker starts from the current comment and description values, which
			// EditReleaseNotes compares with the final revision afterwards.
			var worker = new PreparerAsyncWorker(Component, LifeCycleDefinitionManager, RevisionNamingSchemeManager, hridGeneratorService,
												 componentGuid, componentModel.CommentParameter.Value, componentModel.DescriptionParameter.Value);
			EditReleaseNotes(worker, benchmark, out releaseNotes, out keepLifecycleState);
			return worker;
		}

		private void EditReleaseNotes(PreparerAsyncWorker worker, Infra.Helpers.Benchmark benchmark, out string releaseNotes,
			out bool keepLifecycleState)
		{
			// In silent mode no dialog is shown, the release notes stay empty and the lifecycle
			// state is not kept.
			releaseNotes = string.Empty;
			keepLifecycleState = false;
			Infra.Interfaces.ComponentReleaseNotesDialogResult dialogResult = null;
			if (!silentMode)
			{
				// The benchmark is stopped while the dialog is open, so user time is excluded from
				// the measurement.
				benchmark.Stop();
				dialogResult = InteractionService.ShowComponentReleaseNotesDialog(worker, componentModel);
				benchmark.Start();
				releaseNotes = dialogResult.ReleaseNotes;
				keepLifecycleState = dialogResult.KeepLifecycleState;
			}
			var revision = worker.WaitRevision();
			if (revision == null)
			{
				throw new OperationCanceledException();
			}
			// Only when the advanced section was opened do the name and description entered in the
			// dialog overwrite the revision's values.
			if (dialogResult?.AdvancedOpen == true)
			{
				revision.SetName(dialogResult.ComponentName);
				revision.SetDescription(dialogResult.Description);
			}
			// The revision name maps to the comment parameter. When either value differs, both
			// parameters are copied from the revision and the component is saved.
			if (componentModel.CommentParameter.Value != revision.GetName() ||
				componentModel.DescriptionParameter.Value != revision.GetDescription())
			{
				componentModel.CommentParameter.Value = revision.GetName();
				componentModel.DescriptionParameter.Value = revision.GetDescription();
				Component.Save();
			}
		}

		/// <summary>
		/// Describes the component item by its GUID, HRID, current folder, a fixed content type,
		/// lifecycle definition and naming scheme.
		/// </summary>
		private DXP.IULB_Item CreateComponentItem()
		{
			var item = DXP.IEDMS_VaultHelper.CreateItem(Component.Vault);
			item.SetGUID(componentGuid);
			item.SetHRID(Component.ComponentHrid);
			item.SetFolderGUID(Component.VaultFolderGuid);
			item.SetContentTypeGUID("CB3C11C4-E317-11DF-B822-12313F0024A2");
			item.SetLifeCycleDefinitionGUID(Component.LifecycleDefinitionGuid);
			item.SetRevisionNamingSchemeGUID(Component.RevisionNamingSchemeGuid);
			return item;
		}

		/// <summary>
		/// Links the component revision (the parent) to the template revision (the child), which
		/// may sit in another vault.
		/// </summary>
		private DXP.IULB_ItemRevisionLink CreateComponentTemplateRevisionLink(DXP.IULB_ItemRevision componentRevision)
		{
			var link = DXP.IEDMS_VaultHelper.CreateItemRevisionLink(Component.Vault);
			link.SetParentVaultGUID(Component.VaultGuid);
			link.SetParentItemRevisionGUID(componentRevision.GetGUID());
			link.SetChildVaultGUID(Component.TemplateVaultGuid);
			link.SetChildItemRevisionGUID(Component.TemplateRevisionGuid);
			link.SetHRID("ComponentTemplate");
			return link;
		}

		/// <summary>
		/// Acts only when the folder GUID matches this constant exactly (an ordinal comparison). It
		/// then resolves the folders along VaultFolderPath with a fresh map, queues the missing
		/// ones, and repoints the component to the target folder and marks it modified.
		/// </summary>
		private void CreateComponentFolderIfRequired(DXP.IEDM_Script script)
		{
			if (string.Equals(Component.VaultFolderGuid, "{692D27C4-47E9-4558-8F83-AA573822D446}",
				StringComparison.Ordinal))
			{
				var folderRequest = VaultHelper.EnsureFolders(
					Component.Vault, Component.VaultFolderPath, new Dictionary<string, DXP.IULB_Folder>(),
					"89B6B381-D64E-456E-BF2A-E08CBB186A84");

				foreach (var newFolder in folderRequest.MissingFolders)
				{
					script.AddFolder(newFolder.Folder);
				}

				Component.SetVaultFolder(folderRequest.TargetFolder.Folder, folderRequest.TargetFolder.Path);
				Component.SetModified(true);
			}
		}
	}
}
