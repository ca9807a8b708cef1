// Stand-in for the supply-chain service's data contracts (Altium.Edp.SupplyChain.Contracts.Dto*): plain DTOs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Altium.Edp.SupplyChain.Contracts.Dto.ExtraData;
using Altium.Edp.SupplyChain.Contracts.PartProviders;

namespace Altium.Edp.SupplyChain.Contracts.Dto
{
    public enum ManufacturerLifecycleStatusId
    {
        Unknown,
        New,
        Active,
        Nrnd,
        EndOfLife,
        Discontinued
    }

    public enum CertifyLevel
    {
        None,
        Basic,
        Certified
    }

    public class Parameter
    {
        public Parameter()
        {
        }

        public Parameter(string name, string valueText)
        {
            Name = name;
            ValueText = valueText;
        }

        public string Name { get; set; }
        public string ValueText { get; set; }
        public string ValueUnit { get; set; }
    }

    public class MoneyValue
    {
        public MoneyValue(double amount, string currencyCode)
        {
            Amount = amount;
            CurrencyCode = currencyCode;
        }

        public double Amount { get; }
        public string CurrencyCode { get; }

        public string Format()
        {
            if (double.IsNaN(Amount))
            {
                return null;
            }
            return Amount.ToString("0.00##", CultureInfo.InvariantCulture) + (string.IsNullOrEmpty(CurrencyCode) ? "" : " " + CurrencyCode);
        }
    }

    public class PriceBreak
    {
        public int Quantity { get; set; }
        public double Price { get; set; }
    }

    public class SupplierPart
    {
        public string SupplierName { get; set; }
        public string Sku { get; set; }
        public int Stock { get; set; }
        public string Currency { get; set; }
        public string Url { get; set; }
        public List<PriceBreak> Prices { get; set; } = new List<PriceBreak>();
    }

    public class ProviderPartLifecycleInfo
    {
        public string ProviderName { get; set; }
        public ManufacturerLifecycleStatusId StatusId { get; set; }
        public string StatusName { get; set; }
    }

    public class ManufacturerPartKey : IEquatable<ManufacturerPartKey>
    {
        public ManufacturerPartKey(string manufacturer, string partNumber)
        {
            Manufacturer = manufacturer ?? string.Empty;
            PartNumber = partNumber ?? string.Empty;
        }

        public string Manufacturer { get; }
        public string PartNumber { get; }

        public bool Equals(ManufacturerPartKey other)
        {
            return other != null
                && string.Equals(Manufacturer, other.Manufacturer, StringComparison.OrdinalIgnoreCase)
                && string.Equals(PartNumber, other.PartNumber, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => Equals(obj as ManufacturerPartKey);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Manufacturer) * 31 + StringComparer.OrdinalIgnoreCase.GetHashCode(PartNumber);

        public override string ToString() => Manufacturer + " " + PartNumber;
    }

    public class ManufacturerPart
    {
        public string Id { get; set; }
        public string Manufacturer { get; set; }
        public IList<string> ManufacturerAliases { get; set; } = new List<string>();
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public PartProviderInfo ProviderInfo { get; set; }
        public PartSourceType PartSourceType { get; set; }
        public string PartSourceName { get; set; }
        public string ManagedPartGuid { get; set; }
        public string DetailsUrl { get; set; }
        public string ImageUrl { get; set; }
        public IList<string> DatasheetUrls { get; set; } = new List<string>();
        public IList<Parameter> Parameters { get; set; } = new List<Parameter>();
        public IList<PartExtraParameter> ExtraParameters { get; set; }
        public ManufacturerLifecycleStatusId LifecycleStatusId { get; set; }
        public string LifecycleStatusName { get; set; }
        public IList<ProviderPartLifecycleInfo> Lifecycles { get; set; } = new List<ProviderPartLifecycleInfo>();
        public IList<SupplierPart> SupplierLinks { get; set; }

        public ManufacturerPartKey GetPartKey() => new ManufacturerPartKey(Manufacturer, PartNumber);

        public IEnumerable<ManufacturerPartKey> GetAllPartKeys()
        {
            return new[] { GetPartKey() }.Concat((ManufacturerAliases ?? new List<string>()).Select(alias => new ManufacturerPartKey(alias, PartNumber)));
        }
    }

    public class AltiumManufacturerPart : ManufacturerPart
    {
        public CertifyLevel CertifyLevel { get; set; }
        public string CertifyLevelName { get; set; }
        public string ContentVaultItemGuid { get; set; }
    }

    public class ManufacturerPartWithPartChoiceInfo : AltiumManufacturerPart
    {
        public string PartChoiceGuid { get; set; }
    }

    public class ModelInfo
    {
        public CertifyLevel CertifyLevel { get; set; }
        public string CertifyLevelName { get; set; }
        public string DatasheetSourceUrl { get; set; }
        public string SourcedBy { get; set; }
    }
}

namespace Altium.Edp.SupplyChain.Contracts.Dto.Suggestions
{
    public class Suggestion
    {
        public string Id { get; set; }
        public string Manufacturer { get; set; }
        public string PartNumber { get; set; }
        public string Description { get; set; }
    }
}

namespace Altium.Edp.SupplyChain.Contracts.Dto.ExtraData
{
    public enum PartExtraDataItemType
    {
        Parameter,
        Document,
        Lifecycle,
        CustomPart
    }

    public class PartExtraParameterMetadata
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class PartExtraParameter
    {
        public PartExtraParameterMetadata ParameterMetadata { get; set; }
        public string Value { get; set; }
    }

    public class SearchPartsByManufacturerPartNumberRequest
    {
        public IList<ManufacturerPartKey> ManufacturerPartKeys { get; set; }
        public IEnumerable<string> Options { get; set; }
    }

    public class PartSearchResponse
    {
        public string PartSourceGuid { get; set; }
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public IList<ManufacturerPart> ManufacturerParts { get; set; }
    }
}
