/*
 * Searches manufacturer parts asynchronously, with a token to cancel the search, and converts
 * price strings between currencies. The conversion reports through its bool result whether
 * convertedPrice holds a value.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Altium.Edp.SupplyChain.Contracts.Dto;

namespace SingleComponentEditor.Infrastructure.Interfaces;

public interface IPartSearchProvider
{
    Task<IReadOnlyCollection<ManufacturerPart>> SearchAsync(string manufacturer, string partNumber,
        string partId, string partSourceGuid, int partChoiceType, CancellationToken cancellationToken);
    bool TryParseAndConvertPrice(string priceAsString, string sourceCurrency, string destCurrency, out double convertedPrice);
}
