/*
 * Mutable holder for what importing one part gathers: part details, parameters, symbol, footprint
 * and simulation model lists, datasheet entries, a name and description, and the vault GUIDs of
 * its source. It has no logic of its own.
 */
using System.Collections.Generic;
using Altium.Edp.SupplyChain.Contracts.Dto;
using SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog;
using ModelInfo = SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog.ModelInfo;

namespace SingleComponentEditor.Model.PartSearch
{
    public class PartImportData
    {
        public AltiumManufacturerPart PartDetails { get; set; }
        public IEnumerable<Parameter> Parameters { get; set; }
        public IEnumerable<ModelInfo> Symbols { get; set; }
        public IEnumerable<ModelInfo> Footprints { get; set; }
        public IEnumerable<ModelInfo> Simulations { get; set; }
        public IEnumerable<string> DataSheets { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public PartSourceInfo SourceInfo { get; set; }
    }
}
