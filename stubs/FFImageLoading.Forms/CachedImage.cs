// Stand-in for FFImageLoading.Forms' CachedImage (package Xamarin.FFImageLoading.Forms): an Image
// with the loading options that the app's XAML sets. Xamarin.Forms loads the source itself here;
// downsampling and fading have nothing to do without a screen, so they are only held. When a new
// source can be loaded (a file that exists, a stream or an address), SuccessCommand is run with
// that source as its parameter.
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty FadeAnimationEnabledProperty =
            BindableProperty.Create(nameof(FadeAnimationEnabled), typeof(bool), typeof(CachedImage), true);

        public static readonly BindableProperty SuccessCommandProperty =
            BindableProperty.Create(nameof(SuccessCommand), typeof(ICommand), typeof(CachedImage), null);

        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }

        public bool FadeAnimationEnabled
        {
            get { return (bool)GetValue(FadeAnimationEnabledProperty); }
            set { SetValue(FadeAnimationEnabledProperty, value); }
        }

        public ICommand SuccessCommand
        {
            get { return (ICommand)GetValue(SuccessCommandProperty); }
            set { SetValue(SuccessCommandProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == SourceProperty.PropertyName)
            {
                var source = Source;
                var command = SuccessCommand;
                if (source != null && CanLoad(source) && command != null && command.CanExecute(source))
                {
                    command.Execute(source);
                }
            }
        }

        private static bool CanLoad(ImageSource source)
        {
            var file = source as FileImageSource;
            if (file != null)
            {
                return !string.IsNullOrEmpty(file.File) && File.Exists(file.File);
            }

            var address = source as UriImageSource;
            if (address != null)
            {
                return address.Uri != null;
            }

            return !source.IsEmpty;
        }
    }
}
