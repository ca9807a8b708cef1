// Stand-in for the part-search cloud client (Altium.Edp.PartSearch.*): its dialogs cannot be shown here,
// so they answer from the parts catalog with what their input identifies (the select-part dialog with the part
// that PartSearchEntry.PartSelection names).
using System;
using System.Collections.Generic;
using System.Linq;
using Altium.Edp.PartSearch.Interfaces.Models;
using Altium.Edp.SupplyChain.Contracts;
using Altium.Edp.SupplyChain.Contracts.Dto;

namespace Altium.Edp.PartSearch.Interfaces.Models
{
    public class PartSearchDialogModel
    {
        public bool IsSuccess { get; set; }
        public ManufacturerPart SelectedPart { get; set; }
    }

    public class AddPartChoicesDialogModel
    {
        public bool IsSuccess { get; set; }
        public IList<ManufacturerPart> SelectedParts { get; set; } = new List<ManufacturerPart>();
    }
}

namespace Altium.Edp.PartSearch.Interfaces
{
    public class PartSearchEntry
    {
        private static readonly string[] PartNumberParameters = { "Manufacturer Part Number", "Manufacturer Part Number 1", "MPN", "Part Number", "Comment", "Name" };
        private static readonly string[] ManufacturerParameters = { "Manufacturer", "Manufacturer 1", "Manufacturer Name" };

        public static PartSearchEntry Instance { get; } = new PartSearchEntry();

        // The select-part dialog has no UI here: it answers with the catalog part of this id, chosen beforehand, else "not chosen".
        public static string PartSelection;

        public PartSearchDialogModel ShowSelectPartDialog() => Answer(PartsCatalog.FindById(PartSelection));

        public PartSearchDialogModel GetPartByAcquisitionRequest(string requestId) => Answer(PartsCatalog.FindById(requestId));

        private static PartSearchDialogModel Answer(CatalogPart part)
        {
            return part == null
                ? new PartSearchDialogModel { IsSuccess = false }
                : new PartSearchDialogModel { IsSuccess = true, SelectedPart = PartsCatalog.ToPart<AltiumManufacturerPart>(part) };
        }

        public AddPartChoicesDialogModel ShowAddPartChoicesDialog(Dictionary<string, string> componentParameters)
        {
            var parameters = new Dictionary<string, string>(componentParameters ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            string Value(IEnumerable<string> names) => names.Select(n => parameters.TryGetValue(n, out var v) ? v : null).FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
            var partNumber = Value(PartNumberParameters);
            var manufacturer = Value(ManufacturerParameters);
            var part = partNumber == null ? null
                : manufacturer != null ? PartsCatalog.Find(manufacturer, partNumber)
                : PartsCatalog.Parts.FirstOrDefault(p => string.Equals(p.PartNumber, partNumber.Trim(), StringComparison.OrdinalIgnoreCase));
            var result = new AddPartChoicesDialogModel { IsSuccess = part != null };
            if (part != null)
            {
                result.SelectedParts.Add(PartsCatalog.ToPart<AltiumManufacturerPart>(part));
            }
            return result;
        }
    }
}

namespace Altium.Edp.PartSearch.Cloud.Model.Dto
{
    public class PartIdentifier
    {
        public PartIdentifier(string partSourceGuid, string partId, string partNumber, string manufacturer)
        {
            PartSourceGuid = partSourceGuid;
            PartId = partId;
            PartNumber = partNumber;
            Manufacturer = manufacturer;
        }

        public string PartSourceGuid { get; }
        public string PartId { get; }
        public string PartNumber { get; }
        public string Manufacturer { get; }
    }
}
