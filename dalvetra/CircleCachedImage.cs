using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace dalvetra
{
    /// <summary>
    /// A CachedImage clipped to the largest circle that fits its size, for avatars.
    /// </summary>
    public class CircleCachedImage : CachedImage
    {
        public CircleCachedImage()
        {
            SizeChanged += (sender, e) =>
            {
                if (Width <= 0 || Height <= 0)
                {
                    return;
                }

                double radius = System.Math.Min(Width, Height) / 2;
                Clip = new EllipseGeometry(new Point(Width / 2, Height / 2), radius, radius);
            };
        }
    }
}
