/*
 * Adapts the supply chain service to the editor's part suggestion and part search interfaces. A
 * static, lazily created part provider serves suggestions and detail lookups, while parameterised
 * searches and currency conversion go through the supply chain part and currency managers. Each
 * entry point that uses those managers first starts the supply chain server module and makes sure
 * its vaults are initialized. Failures surface differently per method: suggestions fall back to an
 * empty list, searches return null for missing data and wrap exceptions, details throw on an empty
 * response, and price conversion returns false.
 */
using Altium.Edp.SupplyChain.Contracts;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.Edp.SupplyChain.Contracts.EdpInteraction;
using Altium.Edp.SupplyChain.Contracts.PartProviders;
using Altium.Edp.SupplyChain.Contracts.PartSearch;
using Altium.Edp.SupplyChain.Contracts.PartSearch.Dto;
using Altium.Edp.SupplyChain.Contracts.PartSearch.Dto.Suggestions;
using SingleComponentEditor.Infrastructure.Interfaces;
using SingleComponentEditor.Model.PartSearch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SingleComponentEditor.Infrastructure.PartsProvider
{
    class SupplyChainProvider : ISuggestionProvider, IPartSearchProvider
    {
        /// <summary>
        /// Created on first use by GetAltiumPartProvider and shared by all instances; in Lazy's
        /// default thread-safe mode a factory exception is cached and rethrown on every later
        /// access.
        /// </summary>
        private static readonly Lazy<IPartProvider> AltiumPartProvider = new Lazy<IPartProvider>(GetAltiumPartProvider);
        private static IPartProvider PartProvider => AltiumPartProvider.Value;
        /// <summary>
        /// Null when the provider does not implement ISuggestionsSearch; the exception that then
        /// follows in GetSuggestionsAsync is caught there.
        /// </summary>
        private static ISuggestionsSearch SuggestionsSearcher => AltiumPartProvider.Value as ISuggestionsSearch;

        public PartProviderInfo AltiumPartProviderInfo => PartProvider.ProviderInfo;

        /// <summary>
        /// Blocks the calling thread until the async search completes.
        /// </summary>
        public IEnumerable<IPartModel> GetSuggestions(string filter) => GetSuggestionsAsync(filter).Result;

        public async Task<IEnumerable<IPartModel>> GetSuggestionsAsync(string filter)
        {
            IEnumerable<IPartModel> result = Enumerable.Empty<IPartModel>();
            // Blank or whitespace filters return an empty sequence without contacting the service.
            if (string.IsNullOrWhiteSpace(filter)) return result;
            try
            {
                SuggestionsRequest suggestionsRequest = new SuggestionsRequest { Size = 8, SearchString = filter };
                SuggestionsResult suggestResult = await SuggestionsSearcher.GetSuggestionsAsync(suggestionsRequest).ConfigureAwait(false);
                if (suggestResult != null)
                    result = suggestResult.Suggestions.Select(PartModel.CreateFromSuggestion);
            }
            catch (Exception)
            {
            }
            // Any exception raised while requesting suggestions leaves this as the empty sequence.
            return result;
        }

        public AltiumManufacturerPart GetDetails(long componentId)
        {
            // The component ID becomes the descriptor string, and the options ask for manufacturer
            // parts with their parameters and documents.
            PartsRequest partsRequest = new PartsRequest
            {
                ProviderInfo = PartProvider.ProviderInfo,
                Descriptor = new PartDescriptor(componentId.ToString()),
                Options = new HashSet<string>()
                {
                    "IncludeManufacturerParts",
                    "IncludeManufactureParameters",
                    "IncludeManufactureDocuments"
                }
            };

            var result = PartProvider.Get(partsRequest);
            
            // Throws when the response is null, has no manufacturer parts, or its first part is
            // not an AltiumManufacturerPart.
            if (result?.ManufacturerParts.FirstOrDefault() is not AltiumManufacturerPart part)
                throw new Exception("server response is empty");

            return part;
        }

        public async Task<IReadOnlyCollection<ManufacturerPart>> SearchAsync(string manufacturer, string partNumber,
            string partId, string partSourceGuid, int partChoiceType, CancellationToken cancellationToken)
        {
            // Cancellation is checked only here; the token is not passed to the request.
            if (cancellationToken.IsCancellationRequested) return null;

            InitializeSupplyChain();
            var partManager = SupplyChainEntry.Instance?.PartManager;
            if (partManager == null) return null;

            // A non-blank partId takes priority over the manufacturer and part number pair.
            var partDescriptor = !string.IsNullOrWhiteSpace(partId)
                ? new PartDescriptor(partId)
                : new PartDescriptor(manufacturer, partNumber);

            // The integer is cast to TPartChoiceType; values outside the mapped members give
            // PartProviderType.Unknown.
            var partProviderType = GetPartProviderType((TPartChoiceType)partChoiceType);

            var request = new PartsRequest
            {
                Descriptor = partDescriptor,
                ProviderInfo = new PartProviderInfo(string.Empty, partSourceGuid, partProviderType),
            };
            request.Options.Add("IncludeSupplierParts");
            request.Options.Add("IncludeSupplierPrices");
            request.Options.Add("IncludeSupplierStocks");

            try
            {
                var result = await partManager.GetAsync(request).ConfigureAwait(false);
                var distributorParts = result.ManufacturerParts;
                if (distributorParts == null) return null;

                // For a non-default provider type, only parts whose provider GUID equals
                // partSourceGuid, ignoring case, are kept.
                if (partProviderType != default(PartProviderType))
                {
                    distributorParts = from part in distributorParts
                                       where string.Equals(partSourceGuid, part.ProviderInfo?.Guid, StringComparison.InvariantCultureIgnoreCase)
                                       select part;
                }

                // ToArray runs the deferred filter inside the try block, so its errors are wrapped
                // as well.
                return distributorParts.ToArray();
            }
            catch (Exception exception)
            {
                // The original exception is kept as the inner exception.
                throw new Exception($"Error searching part '{manufacturer}'-'{partNumber}' in {partProviderType} part provider: {exception.Message}", exception);
            }
        }

        public bool TryParseAndConvertPrice(string priceAsString, string sourceCurrency, string destCurrency, out double convertedPrice)
        {
            // Stays 0 whenever the method returns false.
            convertedPrice = 0.0d;

            InitializeSupplyChain();
            var currencyManager = SupplyChainEntry.Instance?.CurrencyManager;
            if (currencyManager == null) return false;

            // Parsing follows the current culture's number format.
            if (!decimal.TryParse(priceAsString, out var parsedPrice)) return false;

            var convertedDecimal = currencyManager.Convert(parsedPrice, sourceCurrency, destCurrency);
            if (!convertedDecimal.HasValue) return false;

            convertedPrice = Convert.ToDouble(convertedDecimal);

            return true;
        }

        private static IPartProvider GetAltiumPartProvider()
        {
            InitializeSupplyChain();
            return SupplyChainEntry.Instance.PartManager.GetAltiumPartProvider();
        }

        private static void InitializeSupplyChain()
        {
            // Called before every use of the supply chain managers so the server module and vaults
            // are ready.
            DXP.GlobalVars.Client.StartServer("Altum.Edp.SupplyChain");
            SupplyChainEntry.EnsureVaultsInitialized();
        }

        private static PartProviderType GetPartProviderType(TPartChoiceType partChoiceType)
        {
            switch (partChoiceType)
            {
                case TPartChoiceType.pctLocalGlobal:
                case TPartChoiceType.pctAltiumEdp:
                    return PartProviderType.Altium;
                case TPartChoiceType.pctAltium:
                    return PartProviderType.SiLiconExpert;
                default:
                    return PartProviderType.Unknown;
            }
        }
    }
}
