/*
 * Holds a footprint's index, whether it is the default, and a pin map stored as text.
 */
namespace SingleComponentEditor.Model.Releaser
{
    public class FootprintData
    {
        public int FootprintIndex { get; set; }

        public bool IsDefaultFootprint { get; set; }

        public string PinMapAsString { get; set; }
    }
}
