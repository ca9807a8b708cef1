// Stand-in for the supply-chain cloud services (SupplyChainEntry, part manager and provider, suggestions,
// currency, component supply chain, part extra data, model info): they answer from the parts catalog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Altium.Edp.SupplyChain.Contracts.AfsInteraction;
using Altium.Edp.SupplyChain.Contracts.AfsInteraction.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto.ExtraData;
using Altium.Edp.SupplyChain.Contracts.Dto.Suggestions;
using Altium.Edp.SupplyChain.Contracts.PartProviders;
using Altium.Edp.SupplyChain.Contracts.PartSearch;
using Altium.Edp.SupplyChain.Contracts.PartSearch.Dto;
using Altium.Edp.SupplyChain.Contracts.PartSearch.Dto.Suggestions;

namespace Altium.Edp.SupplyChain.Contracts.PartProviders
{
    public interface IPartProvider
    {
        PartProviderInfo ProviderInfo { get; }
        PartsResult Get(PartsRequest request);
    }
}

namespace Altium.Edp.SupplyChain.Contracts.PartSearch
{
    public interface ISuggestionsSearch
    {
        Task<SuggestionsResult> GetSuggestionsAsync(SuggestionsRequest request);
    }
}

namespace Altium.Edp.SupplyChain.Contracts.AfsInteraction
{
    public interface IComponentSupplyChainManager
    {
        Task<ComponentSupplyChainResult> GetSupplyChainAsync(ComponentIdRequest request);
    }
}

namespace Altium.Edp.SupplyChain.Contracts.Dto.ExtraData
{
    public interface IPartExtraDataManager
    {
        bool HasPartExtraParametersCapability { get; }
        Task InitializeAsync(bool refresh);
        IEnumerable<PartExtraDataItemType> GetSupportedExtraDataItemTypes();
        List<string> GetExtraDataIds(IEnumerable<PartExtraDataItemType> types, bool includeHidden, string providerName);
        Task<IEnumerable<PartSearchResponse>> SearchPartsByManufacturerPartNumberAsync(SearchPartsByManufacturerPartNumberRequest request, CancellationToken cancellationToken);
    }
}

namespace Altium.Edp.SupplyChain.Contracts
{
    public interface IPartManager
    {
        IPartProvider GetAltiumPartProvider();
        Task<PartsResult> GetAsync(PartsRequest request);
        PartProviderInfo GetPartProviderInfoByGuid(string guid);
    }

    public interface ICurrencyManager
    {
        decimal? Convert(decimal amount, string sourceCurrency, string destCurrency);
    }

    public interface IModelInfoManager
    {
        Task<ModelInfo> GetModelInfo(string revisionGuid, DateTime revisionDate, CertifyLevel? certifyLevel, string certifyLevelName);
    }

    public class SupplyChainEntry
    {
        private static readonly Lazy<SupplyChainEntry> instance = new Lazy<SupplyChainEntry>(() => new SupplyChainEntry());

        public static SupplyChainEntry Instance => instance.Value;

        public static void EnsureVaultsInitialized()
        {
            _ = PartsCatalog.Data;
        }

        public IPartManager PartManager { get; } = new CatalogPartManager();
        public ICurrencyManager CurrencyManager { get; } = new CatalogCurrencyManager();
        public IComponentSupplyChainManager ComponentSupplyChainManager { get; } = new CatalogComponentSupplyChainManager();
        public IPartExtraDataManager PartExtraDataManager { get; } = new CatalogPartExtraDataManager();
        public IModelInfoManager ModelInfoManager { get; } = new CatalogModelInfoManager();
    }

    internal class CatalogPartProvider : IPartProvider, ISuggestionsSearch
    {
        public PartProviderInfo ProviderInfo => PartsCatalog.ProviderInfo(PartsCatalog.DefaultProvider);

        public PartsResult Get(PartsRequest request)
        {
            var descriptor = request?.Descriptor;
            var providerGuid = request?.ProviderInfo?.Guid;
            var matches = descriptor == null ? Enumerable.Empty<CatalogPart>()
                : !string.IsNullOrEmpty(descriptor.Id) ? PartsCatalog.Parts.Where(p => string.Equals(p.Id, descriptor.Id, StringComparison.OrdinalIgnoreCase))
                : PartsCatalog.Parts.Where(p => p.Keys().Contains(new ManufacturerPartKey(descriptor.Manufacturer, descriptor.PartNumber)));
            if (!string.IsNullOrEmpty(providerGuid))
            {
                matches = matches.Where(p => PartsCatalog.SameGuid(p.Provider ?? PartsCatalog.DefaultProvider.Guid, providerGuid));
            }
            var options = request?.Options ?? new HashSet<string>();
            var all = options.Count == 0;
            return new PartsResult
            {
                ManufacturerParts = matches.Select(p => (ManufacturerPart)PartsCatalog.ToPart<AltiumManufacturerPart>(p,
                    all || options.Contains("IncludeManufactureParameters"),
                    all || options.Contains("IncludeManufactureDocuments"),
                    all || options.Contains("IncludeSupplierParts"))).ToList()
            };
        }

        public Task<SuggestionsResult> GetSuggestionsAsync(SuggestionsRequest request)
        {
            var size = request?.Size > 0 ? request.Size : 10;
            var suggestions = PartsCatalog.Search(request?.SearchString).Take(size)
                .Select(p => new Suggestion { Id = p.Id, Manufacturer = p.Manufacturer, PartNumber = p.PartNumber, Description = p.Description });
            return Task.FromResult(new SuggestionsResult { Suggestions = suggestions.ToList() });
        }
    }

    internal class CatalogPartManager : IPartManager
    {
        private readonly CatalogPartProvider provider = new CatalogPartProvider();

        public IPartProvider GetAltiumPartProvider() => provider;

        public Task<PartsResult> GetAsync(PartsRequest request) => Task.FromResult(provider.Get(request));

        public PartProviderInfo GetPartProviderInfoByGuid(string guid) => PartsCatalog.ProviderInfo(PartsCatalog.Provider(guid));
    }

    internal class CatalogCurrencyManager : ICurrencyManager
    {
        public decimal? Convert(decimal amount, string sourceCurrency, string destCurrency) => PartsCatalog.Convert(amount, sourceCurrency, destCurrency);
    }

    internal class CatalogComponentSupplyChainManager : IComponentSupplyChainManager
    {
        public Task<ComponentSupplyChainResult> GetSupplyChainAsync(ComponentIdRequest request)
        {
            var result = new ComponentSupplyChainResult();
            foreach (var choice in SCH.PartChoiceStore.Get(request.ComponentGuid))
            {
                var part = PartsCatalog.Find(choice.GetPartID(), choice.GetManufacturerName(), choice.GetMPN());
                if (part == null)
                {
                    continue;
                }
                var dto = PartsCatalog.ToPart<ManufacturerPartWithPartChoiceInfo>(part, request.Options?.IncludeParameters ?? true);
                dto.PartChoiceGuid = choice.GetGUID();
                result.ManufacturerPartsPartChoiceInfo.Add(dto);
            }
            return Task.FromResult(result);
        }
    }

    /// <summary>
    /// This stub answers from the local catalog, not the cloud service: it reports no
    /// extra-parameter capability, no item types and no ids, and the refresh flag is ignored.
    /// </summary>
    internal class CatalogPartExtraDataManager : IPartExtraDataManager
    {
        public bool HasPartExtraParametersCapability => false;

        public Task InitializeAsync(bool refresh) => Task.CompletedTask;

        public IEnumerable<PartExtraDataItemType> GetSupportedExtraDataItemTypes() => Enumerable.Empty<PartExtraDataItemType>();

        public List<string> GetExtraDataIds(IEnumerable<PartExtraDataItemType> types, bool includeHidden, string providerName) => new List<string>();

        public Task<IEnumerable<PartSearchResponse>> SearchPartsByManufacturerPartNumberAsync(SearchPartsByManufacturerPartNumberRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var options = new HashSet<string>(request.Options ?? Enumerable.Empty<string>());
            var keys = request.ManufacturerPartKeys ?? new List<ManufacturerPartKey>();
            var aliases = options.Contains("IncludeManufacturerAliases");
            var found = PartsCatalog.Parts
                .Where(p => keys.Any(k => aliases ? p.Keys().Contains(k) : new ManufacturerPartKey(p.Manufacturer, p.PartNumber).Equals(k)))
                .ToList();
            IEnumerable<PartSearchResponse> responses = PartsCatalog.Data.Providers.Select(provider => new PartSearchResponse
            {
                PartSourceGuid = provider.Guid,
                IsSuccess = true,
                ManufacturerParts = found
                    .Where(p => PartsCatalog.SameGuid(p.Provider ?? PartsCatalog.DefaultProvider.Guid, provider.Guid))
                    .Select(p => (ManufacturerPart)PartsCatalog.ToPart<AltiumManufacturerPart>(p,
                        options.Contains("IncludeManufactureParameters"),
                        options.Contains("IncludeManufactureDocuments"),
                        options.Contains("IncludeSupplierParts")))
                    .ToList()
            }).ToList();
            return Task.FromResult(responses);
        }
    }

    internal class CatalogModelInfoManager : IModelInfoManager
    {
        public Task<ModelInfo> GetModelInfo(string revisionGuid, DateTime revisionDate, CertifyLevel? certifyLevel, string certifyLevelName)
        {
            var part = PartsCatalog.Parts.FirstOrDefault(p => PartsCatalog.SameGuid(p.VaultRevisionGuid, revisionGuid));
            if (part == null)
            {
                return Task.FromResult<ModelInfo>(null);
            }
            var level = certifyLevel ?? part.CertifyLevel;
            return Task.FromResult(new ModelInfo
            {
                CertifyLevel = level,
                CertifyLevelName = certifyLevelName ?? (level == CertifyLevel.None ? null : level.ToString()),
                DatasheetSourceUrl = part.Datasheets.Select(PartsCatalog.ResolveUrl).FirstOrDefault(),
                SourcedBy = part.Manufacturer
            });
        }
    }
}
