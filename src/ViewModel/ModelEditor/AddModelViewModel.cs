/*
 * Builds the "add model" menus for a component (symbol, footprint, simulation, harness
 * connectivity, harness layout) and turns each menu choice into a new, wizard-made or vault-picked
 * model choice. Every path adds the choice to the ComponentModel, wraps it in a
 * ModelEditorViewModel, hands that to the parent ModelChoicesEditorViewModel as a placeholder,
 * then records a feature-tracking event. The CanAdd flags are computed from the model's current
 * choices at construction and again on each ModelsListUpdated event, and every menu command's
 * can-execute delegate reads those flags. The parent view model must be set before any command
 * runs, because naming, harness checks and placeholder insertion all go through it.
 */
using Altium.Controls.Wpf;
using DevExpress.Mvvm;
using SCH;
using SingleComponentEditor.Infrastructure.Exceptions;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.ModelChoices;
using SingleComponentEditor.ViewModel.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SingleComponentEditor.ViewModel.ModelEditor
{
	internal class AddModelViewModel : ViewModelBase, IModelEditorViewModel
	{
		/// <summary>
		/// Symbol and footprint menu indexes start at 1, while the simulation and harness indexes
		/// start at the field default of 0.
		/// </summary>
		private int addFootprintMenuIndex = 1;

		private int addSymbolMenuIndex = 1;

		private int addSimulationMenuIndex;

		private int addHarnessConnectivityMenuIndex;

		private int addHarnessLayoutMenuIndex;

		private readonly IMessenger mvvmMessenger;

		private readonly ComponentModel model;

		private readonly IModelEditorSelectionManager selectionManager;

		private IList<MenuItem> addSymbolMenuItems;

		private IList<MenuItem> addFootprintMenuItems;

		private IList<MenuItem> addSimulationMenuItems;

		private IList<MenuItem> addHarnessConnectivityMenuItems;

		private IList<MenuItem> addHarnessLayoutMenuItems;

		/// <summary>
		/// Read from the global client on each access rather than cached.
		/// </summary>
		private static DXP.IInternalOptions Manager => DXP.IClientHelper.GetInternalOptions(DXP.GlobalVars.Client);

		private IModalDialogService DialogService => GetService<IModalDialogService>();

		/// <summary>
		/// The "as" cast yields null when the parent is missing or of another type, so every member
		/// that dereferences it would then throw.
		/// </summary>
		private ModelChoicesEditorViewModel ModelChoicesEditor => ((ISupportParentViewModel)this).ParentViewModel as ModelChoicesEditorViewModel;

		public IList<MenuItem> AddSymbolMenuItems => addSymbolMenuItems;

		public IList<MenuItem> AddFootprintMenuItems => addFootprintMenuItems;

		public IList<MenuItem> AddSimulationMenuItems => addSimulationMenuItems;

		public IList<MenuItem> AddHarnessConnectivityMenuItems => addHarnessConnectivityMenuItems;

		public IList<MenuItem> AddHarnessLayoutMenuItems => addHarnessLayoutMenuItems;

		public int AddSymbolMenuIndex
		{
			get
			{
				return addSymbolMenuIndex;
			}
			set
			{
				addSymbolMenuIndex = value;
				RaisePropertyChanged();
			}
		}

		public int AddFootprintMenuIndex
		{
			get
			{
				return addFootprintMenuIndex;
			}
			set
			{
				addFootprintMenuIndex = value;
				RaisePropertyChanged();
			}
		}

		public int AddSimulationMenuIndex
		{
			get
			{
				return addSimulationMenuIndex;
			}
			set
			{
				addSimulationMenuIndex = value;
				RaisePropertyChanged();
			}
		}

		public int AddHarnessConnectivityMenuIndex
		{
			get
			{
				return addHarnessConnectivityMenuIndex;
			}
			set
			{
				addHarnessConnectivityMenuIndex = value;
				RaisePropertyChanged();
			}
		}

		public int AddHarnessLayoutMenuIndex
		{
			get
			{
				return addHarnessLayoutMenuIndex;
			}
			set
			{
				addHarnessLayoutMenuIndex = value;
				RaisePropertyChanged();
			}
		}

		string IModelEditorViewModel.Name => string.Empty;

		public bool IsDefault => false;

		/// <summary>
		/// The five CanAdd setters are private and are written only by UpdateCanAddStatuses, which
		/// raises one batched change notification for all of them.
		/// </summary>
		public bool CanAddSymbol { get; private set; }

		public bool CanAddFootprint { get; private set; }

		public bool CanAddSimulation { get; private set; }

		public bool CanAddHarnessConnectivity { get; private set; }

		public bool CanAddHarnessLayout { get; private set; }

		/// <summary>
		/// True only when both harness kinds are addable; because CanAddModel returns false for
		/// "HarnessLayout", this currently evaluates to false.
		/// </summary>
		public bool HarnessButtonsSeparatorVisible
		{
			get
			{
				if (CanAddHarnessConnectivity)
				{
					return CanAddHarnessLayout;
				}
				return false;
			}
		}

		public AddModelViewModel(IMessenger messenger, ComponentModel componentModel, IModelEditorSelectionManager selectionManager)
		{
			mvvmMessenger = messenger;
			model = componentModel;
			this.selectionManager = selectionManager;
			// Subscribing before the first status update keeps the flags in step with later
			// changes to the model's choices.
			model.ModelsListUpdated += OnModelsListUpdated;
			UpdateCanAddStatuses();
			addSymbolMenuItems = new List<MenuItem>
			{
				new MenuItem
				{
					Header = "New",
					Command = new DelegateCommand(delegate
					{
						// The first argument is the model kind and the second the document kind;
						// the two differ for simulation ("SimModel") and both harness kinds.
						NewModel("SCHLIB", "SCHLIB");
					}, () => CanAddSymbol)
				},
				new MenuItem
				{
					Header = "Wizard...",
					Command = new DelegateCommand(delegate
					{
						NewSymbolFromWizard();
					}, () => CanAddSymbol)
				},
				new MenuItem
				{
					Header = "Existing...",
					Command = new SimpleCommand(delegate
					{
						AddModelFromVault("SCHLIB");
					}, () => CanAddSymbol)
				}
			};
			// Footprint and simulation "Existing..." call AddModelsFromVault, which accepts
			// several picks; symbol and harness call the single-pick AddModelFromVault.
			addFootprintMenuItems = new List<MenuItem>
			{
				new MenuItem
				{
					Header = "New",
					Command = new DelegateCommand(delegate
					{
						NewModel("PCBLIB", "PCBLIB");
					}, () => CanAddFootprint)
				},
				new MenuItem
				{
					Header = "Wizard...",
					Command = new DelegateCommand(delegate
					{
						NewFootprintFromWizard();
					}, () => CanAddFootprint)
				},
				new MenuItem
				{
					Header = "Existing...",
					Command = new SimpleCommand(delegate
					{
						AddModelsFromVault("PCBLIB");
					}, () => CanAddFootprint)
				}
			};
			addSimulationMenuItems = new List<MenuItem>
			{
				new MenuItem
				{
					Header = "New",
					Command = new DelegateCommand(delegate
					{
						NewModel("SIM", "SimModel");
					}, () => CanAddSimulation)
				},
				new MenuItem
				{
					Header = "Existing...",
					Command = new SimpleCommand(delegate
					{
						AddModelsFromVault("SIM");
					}, () => CanAddSimulation)
				}
			};
			addHarnessConnectivityMenuItems = new List<MenuItem>
			{
				new MenuItem
				{
					Header = "New",
					Command = new DelegateCommand(delegate
					{
						NewModel("HarnessWiring", "HarnessLibrary");
					}, () => CanAddHarnessConnectivity)
				},
				new MenuItem
				{
					Header = "Existing...",
					Command = new SimpleCommand(delegate
					{
						AddModelFromVault("HarnessWiring");
					}, () => CanAddHarnessConnectivity)
				}
			};
			addHarnessLayoutMenuItems = new List<MenuItem>
			{
				new MenuItem
				{
					Header = "New",
					Command = new DelegateCommand(delegate
					{
						NewModel("HarnessLayout", "PCBLIB");
					}, () => CanAddHarnessLayout)
				},
				new MenuItem
				{
					Header = "Existing...",
					Command = new SimpleCommand(delegate
					{
						AddModelFromVault("HarnessLayout");
					}, () => CanAddHarnessLayout)
				}
			};
		}

		/// <summary>
		/// A harness kind is refused when the parent does not support harness libraries. Otherwise
		/// the method names, adds and places the choice, opens its document and tracks
		/// "Add.&lt;KindHrid&gt;.New".
		/// </summary>
		public void NewModel(string modelKind, string documentKind)
		{
			if (CheckModelAllowed(modelKind))
			{
				string modelName = GenerateUniqueModelName(modelKind);
				model.AddNewModelChoice(modelKind, documentKind, modelName, out var modelChoice);
				AddModelInternal(modelChoice);
				// The document is opened only after the placeholder exists in the parent editor.
				modelChoice.OpenDocument();
				MonitorHelper.TrackFeature("SingleComponentEditorTileActions", string.Concat("Add.", modelChoice.KindHrid, ".New"));
			}
		}

		/// <summary>
		/// False when the option is not defined, so the release-manager browser is then used.
		/// </summary>
		private bool UseComponentsPanelForBrowsing
		{
			get
			{
				if (Manager.OptionExists("ComponentSearch.UseForModelsBrowsing"))
				{
					return Manager.ReadBoolean("ComponentSearch.UseForModelsBrowsing");
				}
				return false;
			}
		}

		/// <summary>
		/// Picks one released model, either through the components panel or the release-manager
		/// browser, and adds it through AddExistingModelCore. Cancelling either picker returns
		/// without change.
		/// </summary>
		public void AddModelFromVault(string modelKind)
		{
			if (!CheckModelAllowed(modelKind))
			{
				return;
			}
			try
			{
				// The component's own vault is the starting value; the browser may replace it
				// through the ref argument.
				string vaultGuid = model.VaultGuid;
				string itemGuid = string.Empty;
				string revisionGuid = string.Empty;
				if (UseComponentsPanelForBrowsing)
				{
					EDP.IModelIdentifier modelIdentifier;
					// A false result or a null identifier both count as a cancelled pick.
					if (!EDP.Utils.GetComponentSearch().TrySelectModel(modelKind, out modelIdentifier) || modelIdentifier == null)
					{
						return;
					}
					vaultGuid = modelIdentifier.GetVaultGUID();
					revisionGuid = modelIdentifier.GetRevisionGUID();
					itemGuid = modelIdentifier.GetItemGUID();
				}
				else
				{
					DXP.IEDesignData_ReleaseManager releaseManager = DXP.IEDesignDataInterfaceHelper.GetState_ReleaseManager(DXP.GlobalVars.EDesignData);
					string projectGuid = string.Empty;
					DXP.TBrowseItemsOptionSet hideObsoletesOption = new DXP.TBrowseItemsOptionSet { DXP.TBrowseItemsOption.eBrowseItemsOption_Paginate };
					string modelFolder = model.GetSameKindModelFolder(modelKind);
					if (!DXP.IEDesignData_ReleaseManagerHelper.BrowseReleasedItems(releaseManager, ref vaultGuid, ref itemGuid, ref revisionGuid, projectGuid, hideObsoletesOption, ModelHelper.GetModelHelper(modelKind).ContentTypeGuid, string.Empty, modelFolder))
					{
						return;
					}
				}
				// Only the vault and revision GUIDs are passed on; the item GUID is collected but
				// not used here.
				AddExistingModelCore(modelKind, vaultGuid, revisionGuid);
			}
			catch (DownloadException ex)
			{
				Dialogs.ShowError(ex.Message);
			}
			catch (VaultException ex)
			{
				VaultErrorMessageBox.Show(ex);
			}
		}

		/// <summary>
		/// Like AddModelFromVault, but the release-manager browser can return several revisions,
		/// and each is added in turn under a wait cursor. The components-panel path still yields
		/// one model.
		/// </summary>
		public void AddModelsFromVault(string modelKind)
		{
			try
			{
				if (UseComponentsPanelForBrowsing)
				{
					if (!EDP.Utils.GetComponentSearch().TrySelectModel(modelKind, out var modelIdentifier) || modelIdentifier == null)
					{
						return;
					}
					// The using block restores the cursor even when the add throws.
					using (new WaitCursor())
					{
						string vaultGuid = modelIdentifier.GetVaultGUID();
						string revisionGuid = modelIdentifier.GetRevisionGUID();
						AddExistingModelCore(modelKind, vaultGuid, revisionGuid);
						return;
					}
				}
				// Every revision picked in this dialog is added against this one vault GUID.
				string selectedVaultGuid = model.VaultGuid;
				DXP.ADStrings itemGuids = new DXP.ADStrings();
				DXP.ADStrings revisionGuids = new DXP.ADStrings();
				DXP.IEDesignData_ReleaseManager releaseManager = DXP.IEDesignDataInterfaceHelper.GetState_ReleaseManager(DXP.GlobalVars.EDesignData);
				string projectGuid = string.Empty;
				DXP.TBrowseItemsOptionSet hideObsoletesOption = new DXP.TBrowseItemsOptionSet { DXP.TBrowseItemsOption.eBrowseItemsOption_Paginate };
				string modelFolder = model.GetSameKindModelFolder(modelKind);
				if (!DXP.IEDesignData_ReleaseManagerHelper.BrowseMultipleReleasedItems(releaseManager, ref selectedVaultGuid, itemGuids, revisionGuids, projectGuid, hideObsoletesOption, ModelHelper.GetModelHelper(modelKind).ContentTypeGuid, string.Empty, modelFolder))
				{
					return;
				}
				using (new WaitCursor())
				{
					// The count comes from itemGuids while revisionGuids is indexed, so both lists
					// must have the same length.
					int count = itemGuids.GetCount();
					for (int i = 0; i < count; i++)
					{
						// An exception part-way leaves the models added so far in place and ends
						// the loop in the catch blocks below.
						AddExistingModelCore(modelKind, selectedVaultGuid, revisionGuids.GetItem(i));
					}
				}
			}
			catch (DownloadException ex)
			{
				Dialogs.ShowError(ex.Message);
			}
			catch (VaultException ex)
			{
				VaultErrorMessageBox.Show(ex);
			}
		}

		/// <summary>
		/// Shared by both vault paths; returns the new editor view model so internal callers can
		/// use it.
		/// </summary>
		internal ModelEditorViewModel AddExistingModelCore(string modelKind, string vaultGuid, string revisionGuid)
		{
			ModelChoiceModel modelChoice = model.AddModelFromVault(modelKind, vaultGuid, revisionGuid);
			ModelEditorViewModel result = AddModelInternal(modelChoice);
			MonitorHelper.TrackFeature("SingleComponentEditorTileActions", string.Concat("Add.", modelChoice.KindHrid, ".Existing"));
			return result;
		}

		/// <summary>
		/// The symbol wizard is given a generated unique name, whereas the footprint wizard below
		/// receives none.
		/// </summary>
		public void NewSymbolFromWizard()
		{
			// When the wizard call returns false, nothing is added, opened or tracked.
			if (model.TryAddSymbolFromWizard(GenerateUniqueModelName("SCHLIB"), out var modelChoice))
			{
				AddModelInternal(modelChoice);
				modelChoice.OpenDocument();
				MonitorHelper.TrackFeature("SingleComponentEditorTileActions", "Add." + modelChoice.KindHrid + ".Wizard");
			}
		}

		public void NewFootprintFromWizard()
		{
			if (model.TryAddFootprintFromWizard(out var modelChoice))
			{
				AddModelInternal(modelChoice);
				modelChoice.OpenDocument();
				MonitorHelper.TrackFeature("SingleComponentEditorTileActions", "Add." + modelChoice.KindHrid + ".Wizard");
			}
		}

		/// <summary>
		/// Creates the tile view model for the choice and inserts it into the parent editor's list.
		/// </summary>
		private ModelEditorViewModel AddModelInternal(ModelChoiceModel modelChoice)
		{
			ModelEditorViewModel result = new ModelEditorViewModel(mvvmMessenger, modelChoice, selectionManager);
			ModelChoicesEditor.AddModelPlaceholder(result);
			return result;
		}

		/// <summary>
		/// Fills the kind's name template with a counter starting at 1 (and the component comment,
		/// with "/" replaced by "_", when one is present), incrementing until no existing tile has
		/// that name. For example, comment "A/B" gives "A_B"; if the name built with counter 1 is
		/// taken, counter 2 is tried next.
		/// </summary>
		private string GenerateUniqueModelName(string modelKind)
		{
			string comment = model.CommentParameter?.Value?.Replace("/", "_");
			string modelName;
			int i = 1;
			do
			{
				// The counter is post-incremented inside the chosen branch, so each pass of the
				// loop uses the next value.
				modelName = ((!string.IsNullOrWhiteSpace(comment)) ? string.Format(ModelHelper.GetModelHelper(modelKind).NameTemplateForNamedComponent, i++, comment) : string.Format(ModelHelper.GetModelHelper(modelKind).NameTemplateForUnnamedComponent, i++));
			}
			while (ModelChoicesEditor.ModelChoices.Any((ModelEditorViewModel mc) => mc.Name == modelName));
			return modelName;
		}

		/// <summary>
		/// Non-harness kinds always pass; the two harness kinds, matched case-insensitively, pass
		/// only when the parent editor supports harness libraries.
		/// </summary>
		private bool CheckModelAllowed(string modelKind)
		{
			if (!string.Equals(modelKind, "HarnessWiring", StringComparison.OrdinalIgnoreCase) && !string.Equals(modelKind, "HarnessLayout", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return ModelChoicesEditor.IsHarnessLibrarySupported;
		}

		/// <summary>
		/// The switch matches kinds exactly and returns false for unknown ones. A symbol needs no
		/// linked symbol and no harness wiring; footprint and simulation need no harness wiring;
		/// harness wiring needs no linked choice of any kind; harness layout is never addable.
		/// </summary>
		public bool CanAddModel(string modelKind)
		{
			switch (modelKind)
			{
			case "SCHLIB":
			{
				bool hasNoSymbol = !HasModelKind("SCHLIB");
				if (!hasNoSymbol)
				{
					return false;
				}
				return !HasModelKind("HarnessWiring");
			}
			case "PCBLIB":
			case "SIM":
				return !HasModelKind("HarnessWiring");
			case "HarnessWiring":
				return !model.ModelChoices.Where((ModelChoiceModel mc) => mc.ModelLink != null).Any();
			case "HarnessLayout":
				return false;
			default:
				return false;
			}
		}

		/// <summary>
		/// Choices with a null ModelLink are ignored, and kinds are compared case-insensitively.
		/// </summary>
		public bool HasModelKind(string modelKind)
		{
			return model.ModelChoices.Any((ModelChoiceModel mc) => mc.ModelLink != null && string.Equals(mc.ModelKind, modelKind, StringComparison.OrdinalIgnoreCase));
		}

		private void OnModelsListUpdated(object sender, EventArgs e)
		{
			UpdateCanAddStatuses();
		}

		/// <summary>
		/// Recomputes all five flags from the current choices and then notifies the view.
		/// </summary>
		private void UpdateCanAddStatuses()
		{
			CanAddSymbol = CanAddModel("SCHLIB");
			CanAddFootprint = CanAddModel("PCBLIB");
			CanAddSimulation = CanAddModel("SIM");
			CanAddHarnessConnectivity = CanAddModel("HarnessWiring");
			CanAddHarnessLayout = CanAddModel("HarnessLayout");
			RaisePropertiesChanged("CanAddSymbol", "CanAddFootprint", "CanAddSimulation", "CanAddHarnessConnectivity", "CanAddHarnessLayout");
		}
	}
}
