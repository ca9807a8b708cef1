/*
 * Holds the footprint data of an item revision link in one settable property.
 */
namespace SingleComponentEditor.Model.Releaser
{
    public class ItemRevisionLinkData
    {
        public FootprintData Footprint { get; set; }
    }
}
