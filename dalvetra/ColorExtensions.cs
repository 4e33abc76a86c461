using Xamarin.Forms;

namespace dalvetra
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The colour as #AARRGGBB text.
        /// </summary>
        public static string ToHexString(this Color color)
        {
            return color.ToHex();
        }
    }
}
