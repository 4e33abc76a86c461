// Stand-in for Grial's LinearGradient and GradientColor (UXDivers Grial UI kit): the gradients
// that the themes define. They are plain descriptions; a renderer would paint them.
using System.Collections.Generic;
using Xamarin.Forms;

namespace UXDivers.Grial
{
    [ContentProperty(nameof(Colors))]
    public class LinearGradient
    {
        /// <summary>The direction of the gradient in degrees.</summary>
        public double Angle { get; set; }

        public IList<GradientColor> Colors { get; } = new List<GradientColor>();
    }

    public class GradientColor
    {
        public Color Color { get; set; }

        /// <summary>Where the colour stands along the gradient, from 0 to 1.</summary>
        public double Position { get; set; }

        public double Opacity { get; set; } = 1;
    }
}
