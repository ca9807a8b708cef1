/*
 * Converts a packed PCB color value to a WPF color.
 */
using System.Windows.Media;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class ColorExtensions
    {
        // A PCB color is 0x00BBGGRR.
        public static Color PcbColorToColor(this uint pcbColor)
        {
            // The low byte is red, so 0x0000FF00 gives green; the top byte is dropped.
            return Color.FromRgb((byte)pcbColor, (byte)(pcbColor >> 8), (byte)(pcbColor >> 16));
        }
    }
}
