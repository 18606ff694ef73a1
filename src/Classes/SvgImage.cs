/*
 * An SVG cached image that can be sized as fractions of the screen. For example, 0.5 for width
 * requests half the screen width in device-independent units.
 */
using FFImageLoading.Svg.Forms;

namespace obroza.Classes
{
    public class SvgImage : SvgCachedImage
    {
        /// <summary>
        /// Height comes before width in the parameters, which is the reverse of how they are
        /// applied.
        /// </summary>
        public SvgImage(double proportionalHeight, double proportionalWidth)
        {
            this.WidthRequest = Utils.ScreenWidthProportionInDIPixels((float)proportionalWidth);
            this.HeightRequest = Utils.ScreenHeightProportionInDIPixels((float)proportionalHeight);
        }

        public SvgImage()
        {
        }
    }
}
