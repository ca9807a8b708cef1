// Stand-in for the supply-chain views library's services, helpers and resources (Altium.SupplyChain.Views.*):
// supplier offers are summarised for real (stock, best unit price in the wanted currency).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Altium.Edp.SupplyChain.Contracts;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.SupplyChain.Views.Dto.SupplierParts;

namespace Altium.SupplyChain.Views
{
    public class PresentationOptions
    {
        public static PresentationOptions Default => new PresentationOptions();

        public string Currency { get; set; } = "USD";
        public int Quantity { get; set; } = 1;
    }
}

namespace Altium.SupplyChain.Views.Dto.SupplierParts
{
    public class SupplierPartPresentation
    {
        public string SupplierName { get; set; }
        public string Sku { get; set; }
        public int Stock { get; set; }
        public string Url { get; set; }
        public MoneyValue UnitPrice { get; set; }
    }

    public class PresentedSummary
    {
        public int TotalAvailableQuantity { get; set; }
        public MoneyValue UnitPrice { get; set; }
    }
}

namespace Altium.SupplyChain.Views.Services
{
    public interface ICommandSender
    {
    }

    public interface ISupplierLinksPresentationManager
    {
        IList<SupplierPartPresentation> GetPresentation(IEnumerable<SupplierPart> supplierParts, PresentationOptions options);
        IList<SupplierPartPresentation> GetPresentationAndSummary(IEnumerable<SupplierPart> supplierParts, PresentationOptions options, out PresentedSummary summary);
    }

    public class SupplierLinksPresentationManager : ISupplierLinksPresentationManager
    {
        public IList<SupplierPartPresentation> GetPresentation(IEnumerable<SupplierPart> supplierParts, PresentationOptions options)
        {
            options ??= PresentationOptions.Default;
            return (supplierParts ?? Enumerable.Empty<SupplierPart>()).Select(s => new SupplierPartPresentation
            {
                SupplierName = s.SupplierName,
                Sku = s.Sku,
                Stock = s.Stock,
                Url = s.Url,
                UnitPrice = UnitPrice(s, options)
            }).ToList();
        }

        public IList<SupplierPartPresentation> GetPresentationAndSummary(IEnumerable<SupplierPart> supplierParts, PresentationOptions options, out PresentedSummary summary)
        {
            options ??= PresentationOptions.Default;
            var presentation = GetPresentation(supplierParts, options);
            var best = presentation.Where(p => p.UnitPrice != null && string.Equals(p.UnitPrice.CurrencyCode, options.Currency, StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p.UnitPrice.Amount).FirstOrDefault();
            summary = new PresentedSummary { TotalAvailableQuantity = presentation.Sum(p => p.Stock), UnitPrice = best?.UnitPrice };
            return presentation;
        }

        private static MoneyValue UnitPrice(SupplierPart supplier, PresentationOptions options)
        {
            var prices = (supplier.Prices ?? new List<PriceBreak>()).OrderBy(b => b.Quantity).ToList();
            var priceBreak = prices.LastOrDefault(b => b.Quantity <= options.Quantity) ?? prices.FirstOrDefault();
            if (priceBreak == null)
            {
                return null;
            }
            var converted = PartsCatalog.Convert((decimal)priceBreak.Price, supplier.Currency, options.Currency);
            return converted.HasValue ? new MoneyValue((double)converted.Value, options.Currency) : new MoneyValue(priceBreak.Price, supplier.Currency);
        }
    }
}

namespace Altium.SupplyChain.Views.Helpers
{
    public static partial class PriceHelper
    {
        public static bool IsValidPrice(this double price) => !double.IsNaN(price) && !double.IsInfinity(price) && price > 0;
    }

    public static partial class DatasheetUriHelper
    {
        public static Uri ConvertToUri(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : new Uri(Path.GetFullPath(url));
        }

        public static string GetSupplierSource(Uri uri)
        {
            return uri == null ? null : uri.IsFile ? "Local" : uri.Host;
        }
    }

    public static partial class DatasheetTooltipHelper
    {
        public static string GetTooltip(Uri uri) => uri?.IsFile == true ? uri.LocalPath : uri?.AbsoluteUri;

        public static string GetTooltipBySource(string source) => string.IsNullOrEmpty(source) ? "Datasheet" : "Datasheet from " + source;

        public static string GetDatasheetDisplayName(int index, string source)
        {
            var name = index > 0 ? "Datasheet " + index : "Datasheet";
            return string.IsNullOrEmpty(source) ? name : name + " (" + source + ")";
        }
    }
}

namespace Altium.SupplyChain.Views.Properties
{
    public static class Strings
    {
        public static string ExtraDataPropertyNullValue => "N/A";
        public static string ExtraDataPropertyNotFound => "The property was not found in {0}";
    }
}

namespace Altium.SupplyChain.Views.Part
{
    // The plug-in imports this namespace (ParametersEditorViewModel) but calls nothing in it.
    public enum PartViewKind
    {
        Part
    }
}
