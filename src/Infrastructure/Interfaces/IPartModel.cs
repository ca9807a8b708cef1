/*
 * A manufacturer part as search and suggestion code see it. The component id is nullable, so a
 * part may have none.
 */
using Altium.Edp.SupplyChain.Contracts.PartProviders;

namespace SingleComponentEditor.Infrastructure.Interfaces;

public interface IPartModel
{
    long? ManufacturerComponentId { get; }
    PartProviderInfo ProviderInfo { get; }
    string ManufacturerName { get; }
    string ManufacturerPartNumber { get; }
    bool IsFromSuggestion { get; }
}
