/*
 * Lightweight identity of a manufacturer part for part search, built either from a search
 * suggestion or from a full ManufacturerPart. Both constructors parse the numeric component ID and
 * copy the manufacturer name and part number. Only the ManufacturerPart constructor fills the
 * provider, and it sets the certification fields only for AltiumManufacturerPart results.
 */
using System.Diagnostics;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto.Suggestions;
using Altium.Edp.SupplyChain.Contracts.PartProviders;
using SingleComponentEditor.Infrastructure.Interfaces;

namespace SingleComponentEditor.Model.PartSearch
{
    [DebuggerDisplay("{ManufacturerName} {ManufacturerPartNumber}")]
    public class PartModel : IPartModel
    {
        public long? ManufacturerComponentId { get; }

        public PartProviderInfo ProviderInfo { get; }

        public string ManufacturerName { get; }
        public string ManufacturerPartNumber { get; }
        public bool IsFromSuggestion { get; }

        public CertifyLevel CertifyLevel { get; set; }
        public string CertifyLevelName { get; set; }
        public bool CanUseCertifyInfo { get; set; }

        public PartModel(Suggestion suggestion)
        {
            // A missing or non-numeric Id gives a null ManufacturerComponentId instead of
            // throwing.
            ManufacturerComponentId = long.TryParse(suggestion.Id, out var result) ? (long?)result : null;
            ManufacturerName = suggestion.Manufacturer;
            ManufacturerPartNumber = suggestion.PartNumber;
            // Suggestions carry no provider or certification data, so those stay null or at their
            // defaults and CanUseCertifyInfo stays false.
            IsFromSuggestion = true;
        }

        public PartModel(ManufacturerPart foundPart)
        {
            ManufacturerComponentId = long.TryParse(foundPart.Id, out var result) ? (long?)result : null;
            ProviderInfo = foundPart.ProviderInfo;
            ManufacturerName = foundPart.Manufacturer;
            ManufacturerPartNumber = foundPart.PartNumber;

            if (foundPart is AltiumManufacturerPart altiumPart)
            {
                CertifyLevel = altiumPart.CertifyLevel;
                CertifyLevelName = altiumPart.CertifyLevelName;
                // Marks the certification values as real data; other part types leave them at
                // their defaults.
                CanUseCertifyInfo = true;
            }
        }

        public static IPartModel CreateFromSuggestion(Suggestion suggestion)
        {
            return new PartModel(suggestion);
        }
    }
}
