/*
 * Builds and maintains the editable list of part choices for one component. ReloadAsync clears the
 * list, asks the parts provider for parts matching the component's part choice data, and fills
 * PartChoices on the UI thread. SortedPartChoices shows the same rows ordered by descending
 * priority. Add opens a search dialog and sends its result through the messenger, and Remove
 * deletes rows from both the list and the model by unique key. Editing is gated by the component's
 * permission, which is rechecked when a document-modified message names this model's library
 * document, and CancelLoading ends any load in progress, which each reload does first.
 */
using Altium.Edp.PartSearch.Interfaces;
using Altium.Edp.PartSearch.Interfaces.Models;
using Altium.Edp.SupplyChain.Contracts;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto.ExtraData;
using ComponentLib;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using SingleComponentEditor.Infrastructure.Helpers;
using SingleComponentEditor.Infrastructure.PartsProvider;
using PartsProvider = SingleComponentEditor.Infrastructure.PartsProvider;
using SingleComponentEditor.Model;
using SingleComponentEditor.Model.PartChoices;
using SingleComponentEditor.ViewModel.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;

namespace SingleComponentEditor.ViewModel
{
    internal class PartChoicesEditorViewModel : ViewModelBase
    {
        private readonly IMessenger mvvmMessenger;
        private readonly ComponentModel model;
        /// <summary>
        /// Read once at construction from an internal option. Merging also needs the vault feature,
        /// which is checked at each load.
        /// </summary>
        private readonly bool mergeCustomOffersEnabled;
        private bool isLoading;
        /// <summary>
        /// Set by GetPartChoicesAsync and cleared by CancelLoading. At most one load is tracked at
        /// a time.
        /// </summary>
        private CancellationTokenSource? loadingTokenSource;
        /// <summary>
        /// Starts true, and the constructor then replaces it with the component's actual
        /// permission.
        /// </summary>
        private bool canChangePartChoices = true;
        private string errorMessage;
        /// <summary>
        /// Unsorted backing store. SortedPartChoices wraps it for display.
        /// </summary>
        public ObservableCollection<PartChoiceViewModel> PartChoices { get; } = new ObservableCollection<PartChoiceViewModel>();

        public PartChoicesEditorViewModel(IMessenger messenger, ComponentModel model)
        {
            mvvmMessenger = messenger;
            this.model = model;
            mergeCustomOffersEnabled = IsMergeCustomOffersEnabled();
            AddCommand = new DelegateCommand(Add, CanAdd);
            RemoveCommand = new DelegateCommand<IList<object>>(Remove, CanRemove);
            // Live sorting re-orders rows when a row's Priority changes, without rebuilding the
            // view.
            SortedPartChoices = new CollectionViewSource
            {
                IsLiveSortingRequested = true,
                Source = PartChoices
            };
            SortedPartChoices.SortDescriptions.Add(new SortDescription(nameof(PartChoiceViewModel.Priority), ListSortDirection.Descending));
            PartChoices.CollectionChanged += PartChoices_CollectionChanged;
            // Registers with the shared default messenger rather than the injected one, so a
            // modification raised from any sender reaches this instance.
            Messenger.Default.Register<DocumentModifiedMessage>(this, DocumentModifiedHandler);

            RefreshCanChangePartChoices();
        }

        private void DocumentModifiedHandler(DocumentModifiedMessage message)
        {
            // Reference comparison: only this exact library document instance triggers a
            // permission refresh.
            if (ReferenceEquals(message.Document, model.CmpLibDoc))
                RefreshCanChangePartChoices();
        }

        private void RefreshCanChangePartChoices()
        {
            CanChangePartChoices = model.Component.GetCanChangePartChoices();
        }

        private void PartChoices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset, as raised by Clear during a reload, is not counted as a user change. Adds,
            // removes and moves are counted.
            if (e.Action != NotifyCollectionChangedAction.Reset)
            {
                IsPartChoicesUpdated = true;
            }
        }

        /// <summary>
        /// Attached to each row after loading and detached before the list is cleared, so rank
        /// edits mark the list as changed.
        /// </summary>
        private void PartChoiceViewModel_RankUpdated(object sender, EventArgs e)
        {
            IsPartChoicesUpdated = true;
        }

        public CollectionViewSource SortedPartChoices { get; }
        public bool IsPartChoicesUpdated { get; private set; }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (value == isLoading)
                {
                    return;
                }
                isLoading = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                if (errorMessage == value)
                {
                    return;
                }
                errorMessage = value;
                RaisePropertiesChanged(nameof(ErrorMessage), nameof(HasError));
            }
        }

        /// <summary>
        /// An empty string counts as no error. ReloadAsync sets it empty when a load starts.
        /// </summary>
        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);
        public DelegateCommand AddCommand { get; }
        public DelegateCommand<IList<object>> RemoveCommand { get; }
        public string AddButtonToolTip { get; private set; }
        public string RemoveButtonToolTip { get; private set; }

        private bool CanChangePartChoices
        {
            get => canChangePartChoices;
            set
            {
                // The setter raises tooltip notifications even when the value is unchanged. A null
                // tooltip means editing is allowed.
                canChangePartChoices = value;
                if (canChangePartChoices)
                {
                    AddButtonToolTip = null;
                    RemoveButtonToolTip = null;
                }
                else
                {
                    AddButtonToolTip = Properties.Resources.DoNotCanUpdatePartChoices;
                    RemoveButtonToolTip = Properties.Resources.DoNotCanUpdatePartChoices;
                }

                RaisePropertiesChanged(nameof(AddButtonToolTip), nameof(RemoveButtonToolTip));
            }
        }

        private void Add()
        {
            // Parameter names become dictionary keys, so two parameters with the same name make
            // ToDictionary throw before the dialog opens.
            var paramDict = model.Parameters.ToDictionary(item => item.Name, item => item.Value);
            var response = PartSearchEntry.Instance.ShowAddPartChoicesDialog(paramDict);
            if (response.IsSuccess)
            {
                try
                {
                    // Any exception raised while the message is handled surfaces here and becomes
                    // ErrorMessage. For a TargetInvocationException, the inner exception's message
                    // is shown, or null if there is none.
                    mvvmMessenger.Send(new AddPartChoiceDataMessage(response));
                }
                catch (TargetInvocationException ex)
                {
                    ErrorMessage = ex.InnerException?.Message;
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                }
            }
        }

        private bool CanAdd()
        {
            return CanChangePartChoices;
        }

        private void Remove(IList<object> items)
        {
            // The selection is copied first, so the loop does not enumerate a list that may change
            // as rows are removed.
            foreach (var item in items.Cast<PartChoiceViewModel>().ToList())
            {
                var key = PartCatalogHelper.CalculatePartUniqueKey(item.Model.PartChoiceData);
                // Walks backwards so RemoveAt does not shift rows still to be checked. Example:
                // with rows [A, B, A2] where A and A2 share a key, selecting A removes index 2 and
                // then index 0, leaving [B].
                for (int i = PartChoices.Count - 1; i >= 0; i--)
                {
                    var row = PartChoices[i];
                    var rowKey = PartCatalogHelper.CalculatePartUniqueKey(row.Model.PartChoiceData);
                    if (key == rowKey)
                    {
                        PartChoices.RemoveAt(i);
                        model.RemovePartChoice(row.Model);
                    }
                }
            }
        }

        private bool CanRemove(IList<object> items)
        {
            // Needs permission and a non-empty selection. A null selection disables the command.
            return CanChangePartChoices && items != null && items.Any();
        }

        internal void Reload()
        {
            // Starts ReloadAsync without waiting for it. Callers that must know when loading ends
            // use ReloadAsync.
            ReloadAsync().ConfigureAwait(true);
        }

        internal async Task ReloadAsync()
        {
            // Cancels an earlier load first, so its late result is discarded instead of being
            // mixed into this list.
            CancelLoading();
            PartChoices.ForEach(p => p.RankUpdated -= PartChoiceViewModel_RankUpdated);
            PartChoices.Clear();

            // With the vault disconnected, the list stays empty and no error is set.
            if (!VaultManager.IsConnected(model.VaultGuid))
            {
                return;
            }

            if (!model.IsSupportedPartCatalog)
            {
                ErrorMessage = "Part choices are supported starting from Vault 3.0";
                return;
            }

            IsLoading = true;
            ErrorMessage = string.Empty;
            try
            {
                // The continuation runs on the captured synchronization context because
                // PartChoices is bound to the UI. If the fetch faulted, task.Result throws an
                // AggregateException, which the catch flattens into ErrorMessage.
                await GetPartChoicesAsync()
                    .ContinueWith(task =>
                    {
                        if (task.IsCanceled)
                        {
                            return;
                        }

                        PartChoices.AddRange(task.Result);
                        PartChoices.ForEach(p => p.RankUpdated += PartChoiceViewModel_RankUpdated);
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.FlattenMessage();
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task<List<PartChoiceViewModel>> GetPartChoicesAsync()
        {
            var viewModels = new List<PartChoiceViewModel>();
            var models = model.RecreatePartChoiceModels();
            var partChoices = models.Select(partChoiceModel => partChoiceModel.PartChoiceData).ToList();
            // Merging custom offers requires both the internal option and vault support.
            var mergeCustomOffers = mergeCustomOffersEnabled && IsMergeCustomOffersFeatureSupported();
            // The token is copied into a local because CancelLoading disposes the source and nulls
            // the field while this await is pending.
            loadingTokenSource = new CancellationTokenSource();
            var token = loadingTokenSource.Token;
            var response = await PartsProvider.PartProvider
                .GetPartsAsync(partChoices, model.VaultGuid, model.Component.GetGUID(), model.Component.GetRevisionGUID()
                    , mergeCustomOffers, token)
                .ConfigureAwait(false);
            // A load cancelled after the provider returned yields an empty list, so the
            // continuation adds nothing.
            if (token.IsCancellationRequested)
            {
                return viewModels;
            }
            var parts = response.ManufacturerParts?.ToList();
            var partsByMpn = response.PartsByMpn?.ToList();
            foreach (var partChoice in models)
            {
                // FindPart matches each choice against the response. Its result is passed to
                // SetPart whether or not a match was found.
                response.FindPart(new PartChoiceDataWrapper(partChoice.PartChoiceData), out var part);
                IEnumerable<ManufacturerPart>? customParts = null;
                // Only choices without a GUID get custom parts. These are the manufacturer parts,
                // across all MPN groups, whose keys include this choice's part key.
                if (mergeCustomOffers && string.IsNullOrEmpty(partChoice.PartChoiceData.GetGUID()))
                {
                    var partKey = PartCatalogHelper.GetPartKey(partChoice.PartChoiceData);
                    customParts = partsByMpn?
                        .SelectMany(r => r.ManufacturerParts?.Where(p => p.GetAllPartKeys().Any(partKey.Equals))
                            ?? Enumerable.Empty<ManufacturerPart>())
                        .ToList();
                }

                partChoice.SetPart(part);
                var viewModel = new PartChoiceViewModel(mvvmMessenger, partChoice, mergeCustomOffers, customParts);
                viewModels.Add(viewModel);
            }

            return viewModels;
        }

        /// <summary>
        /// Both checks are needed: the option must exist and be true. A missing option means
        /// merging is off.
        /// </summary>
        private static bool IsMergeCustomOffersEnabled()
        {
            return DXP.GlobalVars.InternalOptions.OptionExists("EDMS.CustomOffersMerge")
                && DXP.GlobalVars.InternalOptions.ReadBoolean("EDMS.CustomOffersMerge");
        }

        private bool IsMergeCustomOffersFeatureSupported()
        {
            // With no vault, merging is treated as unsupported.
            return model.Vault?.IsFeatureSupported("MergeCustomOffersSupport") ?? false;
        }

        internal void CancelLoading()
        {
            if (loadingTokenSource != null)
            {
                loadingTokenSource.Cancel();
                loadingTokenSource.Dispose();
                loadingTokenSource = null;
            }
            // Runs even when nothing was loading, so the busy flag is always cleared.
            IsLoading = false;
        }
    }
}
