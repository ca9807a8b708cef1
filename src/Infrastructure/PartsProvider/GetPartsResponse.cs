/*
 * Holds the two result sets of a parts lookup, supply-chain parts tied to part choices and MPN
 * search responses, and resolves one part choice against them. FindPart matches by GUID when the
 * choice has one, otherwise by part source plus manufacturer and MPN.
 */
using System.Linq;

#nullable disable

namespace SingleComponentEditor.Infrastructure.PartsProvider
{
    using Altium.Edp.SupplyChain.Contracts.Dto;
    using Altium.Edp.SupplyChain.Contracts.Dto.ExtraData;
    using System.Collections.Generic;

    internal class GetPartsResponse
    {
        public static GetPartsResponse CreateEmpty()
        {
            return new GetPartsResponse();
        }

        private GetPartsResponse() { }

        public GetPartsResponse(
            IEnumerable<ManufacturerPartWithPartChoiceInfo> manufacturerParts,
            IEnumerable<PartSearchResponse> partsByMpn)
        {
            // ToList forces any lazy input here, so deferred work such as the caller's
            // de-duplication runs once at construction; null inputs stay null.
            ManufacturerParts = manufacturerParts?.ToList();
            PartsByMpn = partsByMpn?.ToList();
        }

        public IEnumerable<ManufacturerPartWithPartChoiceInfo> ManufacturerParts { get; }

        public IEnumerable<PartSearchResponse> PartsByMpn { get; }

        public bool FindPart(PartChoiceDataWrapper partChoice, out ManufacturerPart part)
        {
            part = null;
            // A non-empty GUID takes precedence, and the MPN branch is not tried even if the GUID
            // lookup finds nothing. Without a GUID, both manufacturer name and MPN are needed,
            // else part stays null and false is returned.
            if (!string.IsNullOrEmpty(partChoice.Guid))
            {
                part = ManufacturerParts?.FirstOrDefault(p => string.Equals(p.PartChoiceGuid, partChoice.Guid, System.StringComparison.OrdinalIgnoreCase));
            }
            else if (!string.IsNullOrEmpty(partChoice.ManufacturerName) && !string.IsNullOrEmpty(partChoice.Mpn))
            {
                var partKey = new ManufacturerPartKey(partChoice.ManufacturerName, partChoice.Mpn);
                // The response is picked by part source GUID, ignoring case, and the part inside
                // it by key equality.
                part = PartsByMpn
                    ?.FirstOrDefault(p => string.Equals(p.PartSourceGuid, partChoice.PartSourceGuid, System.StringComparison.OrdinalIgnoreCase))
                    ?.ManufacturerParts?.FirstOrDefault(p => p.GetPartKey().Equals(partKey));
            }

            return part != null;
        }
    }
}
