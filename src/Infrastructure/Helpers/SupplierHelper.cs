/*
 * Exposes the supplier manager singleton and copies a part's supplier links into a new list.
 */
using System.Collections.Generic;
using Altium.Edp.SupplyChain.Contracts.Dto;
using SCH;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class SupplierHelper
    {
        public static ISupplierManager SupplierManager => SCH.SupplierManager.Instance;

        public static List<SupplierPart> GetAllSupplierParts(ManufacturerPart part, bool mergeCustomOffers)
        {
            // A null part or null links give an empty list, and the copy leaves the part's own
            // list untouched.
            return new List<SupplierPart>(part?.SupplierLinks ?? new List<SupplierPart>());
        }
    }
}
