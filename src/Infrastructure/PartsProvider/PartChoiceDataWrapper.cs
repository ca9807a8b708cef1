/*
 * Copies the fields of an IPartChoiceData into read-only properties by calling each getter once in
 * the constructor, so later reads, such as GetPartsResponse.FindPart matching on Guid,
 * PartSourceGuid, ManufacturerName and Mpn, use these copies rather than calling the source again.
 */
#nullable disable

namespace SingleComponentEditor.Infrastructure.PartsProvider
{
    using ComponentLib;

    internal class PartChoiceDataWrapper
    {
        public string PartSourceGuid { get; }

        public string PartId { get; }

        public string Mpn { get; }

        public string ManufacturerName { get; }

        public int PartChoiceType { get; }

        public string Description { get; }

        public string PartSourceName { get; }

        public int Rank { get; }

        public string Guid { get; }

        public PartChoiceDataWrapper(IPartChoiceData data)
        {
            PartSourceGuid = data.GetPartSourceGUID();
            PartId = data.GetPartID();
            Mpn = data.GetMPN();
            ManufacturerName = data.GetManufacturerName();
            PartChoiceType = data.GetPartChoiceType();
            Description = data.GetDescription();
            PartSourceName = data.GetPartSourceName();
            Rank = data.GetRank();
            Guid = data.GetGUID();
        }
    }
}
