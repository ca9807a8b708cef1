// Stand-in for the supply-chain cloud's part database: a small parts catalog read from Data/parts-catalog.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.Edp.SupplyChain.Contracts.PartProviders;
using Newtonsoft.Json;

namespace Altium.Edp.SupplyChain.Contracts
{
    internal static class PartsCatalog
    {
        private static readonly object Sync = new object();
        private static CatalogFile data;

        public static string DataFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        public static CatalogFile Data
        {
            get
            {
                lock (Sync)
                {
                    return data ??= JsonConvert.DeserializeObject<CatalogFile>(File.ReadAllText(Path.Combine(DataFolder, "parts-catalog.json")));
                }
            }
        }

        public static IEnumerable<CatalogPart> Parts => Data.Parts;

        public static CatalogProvider DefaultProvider => Data.Providers.First();

        public static CatalogProvider Provider(string guid)
        {
            return Data.Providers.FirstOrDefault(p => SameGuid(p.Guid, guid));
        }

        public static PartProviderInfo ProviderInfo(CatalogProvider provider)
        {
            return provider == null ? null : new PartProviderInfo(provider.Name, provider.Guid, provider.Type) { SourceType = provider.SourceType };
        }

        public static CatalogPart FindById(string id) => Parts.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));

        public static CatalogPart Find(string manufacturer, string partNumber)
        {
            var key = new ManufacturerPartKey(manufacturer, partNumber);
            return Parts.FirstOrDefault(p => p.Keys().Contains(key));
        }

        public static CatalogPart Find(string id, string manufacturer, string partNumber)
        {
            return (string.IsNullOrEmpty(id) ? null : FindById(id)) ?? Find(manufacturer, partNumber);
        }

        public static IEnumerable<CatalogPart> Search(string query)
        {
            var words = (query ?? string.Empty).Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return Enumerable.Empty<CatalogPart>();
            }
            return Parts
                .Where(p => words.All(w => p.SearchText.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderByDescending(p => words.Count(w => string.Equals(p.PartNumber, w, StringComparison.OrdinalIgnoreCase)) * 4
                    + words.Count(w => p.PartNumber.StartsWith(w, StringComparison.OrdinalIgnoreCase)) * 2
                    + words.Count(w => p.Manufacturer.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .ThenBy(p => p.PartNumber, StringComparer.OrdinalIgnoreCase);
        }

        public static T ToPart<T>(CatalogPart part, bool parameters = true, bool documents = true, bool suppliers = true)
            where T : AltiumManufacturerPart, new()
        {
            var provider = Provider(part.Provider) ?? DefaultProvider;
            return new T
            {
                Id = part.Id,
                Manufacturer = part.Manufacturer,
                ManufacturerAliases = part.ManufacturerAliases.ToList(),
                PartNumber = part.PartNumber,
                Description = part.Description,
                ProviderInfo = ProviderInfo(provider),
                PartSourceType = provider.SourceType,
                PartSourceName = provider.Name,
                ManagedPartGuid = part.ManagedPartGuid,
                DetailsUrl = part.DetailsUrl,
                DatasheetUrls = documents ? part.Datasheets.Select(ResolveUrl).ToList() : new List<string>(),
                Parameters = parameters ? part.Parameters.Select(p => new Parameter(p.Name, p.Value) { ValueUnit = p.Unit }).ToList() : new List<Parameter>(),
                LifecycleStatusId = part.Lifecycle,
                LifecycleStatusName = LifecycleName(part.Lifecycle),
                Lifecycles = new List<ProviderPartLifecycleInfo> { new ProviderPartLifecycleInfo { ProviderName = provider.Name, StatusId = part.Lifecycle, StatusName = LifecycleName(part.Lifecycle) } },
                SupplierLinks = suppliers ? part.Suppliers.Select(s => new SupplierPart
                {
                    SupplierName = s.Name,
                    Sku = s.Sku,
                    Stock = s.Stock,
                    Currency = s.Currency,
                    Url = s.Url,
                    Prices = s.Prices.Select(b => new PriceBreak { Quantity = b.Quantity, Price = b.Price }).ToList()
                }).ToList() : null,
                CertifyLevel = part.CertifyLevel,
                CertifyLevelName = part.CertifyLevel == CertifyLevel.None ? null : part.CertifyLevel.ToString(),
                ContentVaultItemGuid = part.VaultItemGuid
            };
        }

        public static string ResolveUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var absolute))
            {
                return absolute.AbsoluteUri;
            }
            return new Uri(Path.GetFullPath(Path.Combine(DataFolder, url))).AbsoluteUri;
        }

        public static string LifecycleName(ManufacturerLifecycleStatusId id)
        {
            switch (id)
            {
                case ManufacturerLifecycleStatusId.New: return "New Product";
                case ManufacturerLifecycleStatusId.Active: return "Volume Production";
                case ManufacturerLifecycleStatusId.Nrnd: return "Not Recommended for New Designs";
                case ManufacturerLifecycleStatusId.EndOfLife: return "End of Life";
                case ManufacturerLifecycleStatusId.Discontinued: return "Obsolete";
                default: return "Unknown";
            }
        }

        public static decimal? Convert(decimal amount, string from, string to)
        {
            if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
            {
                return amount;
            }
            var rates = new Dictionary<string, decimal>(Data.CurrencyRates, StringComparer.OrdinalIgnoreCase);
            if (from == null || to == null || !rates.TryGetValue(from, out var fromRate) || !rates.TryGetValue(to, out var toRate) || fromRate == 0)
            {
                return null;
            }
            return amount / fromRate * toRate;
        }

        public static bool SameGuid(string a, string b)
        {
            return string.Equals(NormalizeGuid(a), NormalizeGuid(b), StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(NormalizeGuid(a));
        }

        public static string NormalizeGuid(string guid) => (guid ?? string.Empty).Trim().Trim('{', '}').ToUpperInvariant();
    }

    internal class CatalogFile
    {
        public List<CatalogProvider> Providers { get; set; } = new List<CatalogProvider>();
        public Dictionary<string, decimal> CurrencyRates { get; set; } = new Dictionary<string, decimal>();
        public List<CatalogPart> Parts { get; set; } = new List<CatalogPart>();
    }

    internal class CatalogProvider
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public PartProviderType Type { get; set; }
        public PartSourceType SourceType { get; set; }
    }

    internal class CatalogPart
    {
        public string Id { get; set; }
        public string Provider { get; set; }
        public string Manufacturer { get; set; }
        public List<string> ManufacturerAliases { get; set; } = new List<string>();
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public ManufacturerLifecycleStatusId Lifecycle { get; set; }
        public CertifyLevel CertifyLevel { get; set; }
        public string ManagedPartGuid { get; set; }
        public string DetailsUrl { get; set; }
        public List<CatalogParameter> Parameters { get; set; } = new List<CatalogParameter>();
        public List<string> Datasheets { get; set; } = new List<string>();
        public List<CatalogSupplier> Suppliers { get; set; } = new List<CatalogSupplier>();
        public string VaultItemGuid { get; set; }
        public string VaultRevisionGuid { get; set; }
        public string PartChoiceGuid { get; set; }

        public string SearchText => PartNumber + " " + Manufacturer + " " + string.Join(" ", ManufacturerAliases) + " " + Description;

        public IEnumerable<ManufacturerPartKey> Keys()
        {
            return new[] { Manufacturer }.Concat(ManufacturerAliases).Select(m => new ManufacturerPartKey(m, PartNumber));
        }
    }

    internal class CatalogParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Unit { get; set; }
    }

    internal class CatalogSupplier
    {
        public string Name { get; set; }
        public string Sku { get; set; }
        public int Stock { get; set; }
        public string Currency { get; set; }
        public string Url { get; set; }
        public List<PriceBreak> Prices { get; set; } = new List<PriceBreak>();
    }
}
