// Stand-in for Grial's OnOrientationDouble and OnOrientationLayoutOptions (UXDivers Grial UI kit):
// a value that depends on the device and its orientation. The device here is held upright: a
// tablet takes PortraitTablet, anything else PortraitPhone; a value that is not set falls back to
// Default. The landscape values are accepted and never chosen.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UXDivers.Grial
{
    public class OnOrientationDouble : IMarkupExtension<double>
    {
        private readonly OnOrientationValues<double> values = new OnOrientationValues<double>(-1);

        public double Default { get { return values.Default; } set { values.Default = value; } }
        public double PortraitPhone { get { return values.PortraitPhone; } set { values.SetPortraitPhone(value); } }
        public double LandscapePhone { get; set; }
        public double PortraitTablet { get { return values.PortraitTablet; } set { values.SetPortraitTablet(value); } }
        public double LandscapeTablet { get; set; }

        public double ProvideValue(IServiceProvider serviceProvider)
        {
            return values.Current();
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }

    public class OnOrientationLayoutOptions : IMarkupExtension<LayoutOptions>
    {
        private readonly OnOrientationValues<LayoutOptions> values =
            new OnOrientationValues<LayoutOptions>(LayoutOptions.Fill);

        public LayoutOptions Default { get { return values.Default; } set { values.Default = value; } }
        public LayoutOptions PortraitPhone { get { return values.PortraitPhone; } set { values.SetPortraitPhone(value); } }
        public LayoutOptions LandscapePhone { get; set; }
        public LayoutOptions PortraitTablet { get { return values.PortraitTablet; } set { values.SetPortraitTablet(value); } }
        public LayoutOptions LandscapeTablet { get; set; }

        public LayoutOptions ProvideValue(IServiceProvider serviceProvider)
        {
            return values.Current();
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }

    /// <summary>The upright values, and whether each was set.</summary>
    internal class OnOrientationValues<T>
    {
        private bool portraitPhoneSet;
        private bool portraitTabletSet;

        public OnOrientationValues(T defaultValue)
        {
            Default = defaultValue;
        }

        public T Default { get; set; }
        public T PortraitPhone { get; private set; }
        public T PortraitTablet { get; private set; }

        public void SetPortraitPhone(T value)
        {
            PortraitPhone = value;
            portraitPhoneSet = true;
        }

        public void SetPortraitTablet(T value)
        {
            PortraitTablet = value;
            portraitTabletSet = true;
        }

        public T Current()
        {
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                return portraitTabletSet ? PortraitTablet : Default;
            }
            return portraitPhoneSet ? PortraitPhone : Default;
        }
    }
}
