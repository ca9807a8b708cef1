// Stand-in for the supply-chain service's request/response contracts (part providers, part search, suggestions, AFS supply chain).
using System.Collections.Generic;
using Altium.Edp.SupplyChain.Contracts.Dto;
using Altium.Edp.SupplyChain.Contracts.Dto.Suggestions;
using Altium.Edp.SupplyChain.Contracts.PartProviders;

namespace Altium.Edp.SupplyChain.Contracts.PartProviders
{
    public enum PartProviderType
    {
        Unknown,
        Altium,
        SiLiconExpert
    }

    public enum PartSourceType
    {
        Unknown,
        App,
        Custom,
        Altium
    }

    public class PartProviderInfo
    {
        public PartProviderInfo(string name, string guid, PartProviderType type)
        {
            Name = name;
            Guid = guid;
            Type = type;
        }

        public string Name { get; }
        public string Guid { get; }
        public PartProviderType Type { get; }
        public PartSourceType SourceType { get; set; }
    }
}

namespace Altium.Edp.SupplyChain.Contracts.EdpInteraction
{
    public enum TPartChoiceType
    {
        pctAltium = 1,
        pctLocalGlobal = 3,
        pctAltiumEdp = 4
    }
}

namespace Altium.Edp.SupplyChain.Contracts.PartSearch.Dto
{
    public class PartDescriptor
    {
        public PartDescriptor(string id)
        {
            Id = id;
        }

        public PartDescriptor(string manufacturer, string partNumber)
        {
            Manufacturer = manufacturer;
            PartNumber = partNumber;
        }

        public string Id { get; }
        public string Manufacturer { get; }
        public string PartNumber { get; }
    }

    public class PartsRequest
    {
        public PartProviderInfo ProviderInfo { get; set; }
        public PartDescriptor Descriptor { get; set; }
        public HashSet<string> Options { get; set; } = new HashSet<string>();
    }

    public class PartsResult
    {
        public IEnumerable<ManufacturerPart> ManufacturerParts { get; set; }
    }
}

namespace Altium.Edp.SupplyChain.Contracts.PartSearch.Dto.Suggestions
{
    public class SuggestionsRequest
    {
        public int Size { get; set; }
        public string SearchString { get; set; }
    }

    public class SuggestionsResult
    {
        public IList<Suggestion> Suggestions { get; set; } = new List<Suggestion>();
    }
}

namespace Altium.Edp.SupplyChain.Contracts.AfsInteraction.Dto
{
    public class SupplyChainRequestOptions
    {
        public bool IncludeParameters { get; set; }
        public bool IncludeCustomSuppliers { get; set; }
        public bool IncludeExtraParameters { get; set; }
        public List<string> SelectedPartExtraParameters { get; set; }
    }

    public class ComponentIdRequest
    {
        public ComponentIdRequest(string vaultGuid, string componentGuid, string componentRevisionGuid)
        {
            VaultGuid = vaultGuid;
            ComponentGuid = componentGuid;
            ComponentRevisionGuid = componentRevisionGuid;
        }

        public string VaultGuid { get; }
        public string ComponentGuid { get; }
        public string ComponentRevisionGuid { get; }
        public SupplyChainRequestOptions Options { get; set; } = new SupplyChainRequestOptions();
    }

    public class ComponentSupplyChainResult
    {
        public IList<ManufacturerPartWithPartChoiceInfo> ManufacturerPartsPartChoiceInfo { get; set; } = new List<ManufacturerPartWithPartChoiceInfo>();
    }
}
