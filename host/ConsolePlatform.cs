// The console stand-in for the phone's platform under Xamarin.Forms: Device.PlatformServices
// (runtime platform Android, main-thread calls and timers through the host's MainLoop, a ticker
// that the loop fires so that animations run to their end within a pump), a phone idiom, a
// portrait phone screen in Device.Info and an ISystemResourcesProvider. Init is idempotent: the
// platform is set up once a process, and each ConsoleHost makes its MainLoop the current one.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace dalvetra.Host
{
    internal static class ConsolePlatform
    {
        private static readonly object Gate = new object();
        private static bool initialized;

        /// <summary>The loop of the host that was started last; main-thread calls go there.</summary>
        public static MainLoop Loop { get; set; }

        public static ConsoleTicker Ticker { get; } = new ConsoleTicker();

        public static void Init()
        {
            lock (Gate)
            {
                if (initialized)
                {
                    return;
                }
                Device.PlatformServices = new PlatformServices();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.Info = new PhoneInfo();
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                initialized = true;
            }
        }

        private sealed class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Loop == null || !Loop.IsLoopThread;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            // The app is run as on an Android phone (the back button, the tab icon font name).
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Loop.Post(_ => action(), null);

            public Ticker CreateTicker() => Ticker;

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? ""))).ToLowerInvariant();
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 16;
                    case NamedSize.Large: return 20;
                    case NamedSize.Header: return 18;
                    case NamedSize.Title: return 22;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            // No network here: an image from an address has no bytes.
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());

            public IIsolatedStorageFile GetUserStoreForApplication() =>
                throw new NotSupportedException("The console host has no isolated storage.");

            public void OpenUriAction(Uri uri) => Console.Out.WriteLine("OPEN: " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback) => Loop.StartTimer(interval, callback);

            public void QuitApplication() => Console.Out.WriteLine("(the app asked to quit)");

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(100, 40));
        }

        /// <summary>A phone in portrait: 1080x1920 pixels at a scale of 3.</summary>
        private sealed class PhoneInfo : DeviceInfo
        {
            public PhoneInfo()
            {
                CurrentOrientation = DeviceOrientation.Portrait;
            }

            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            // The keys of Device.Styles, as a phone's platform gives them (plain label styles).
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey,
                    Device.Styles.BodyStyleKey, Device.Styles.ListItemTextStyleKey,
                    Device.Styles.ListItemDetailTextStyleKey, Device.Styles.CaptionStyleKey })
                {
                    resources[key] = new Style(typeof(Label));
                }
                return resources;
            }
        }
    }

    /// <summary>The animation clock: the MainLoop fires it while it has animations to run.</summary>
    internal sealed class ConsoleTicker : Ticker
    {
        public bool IsRunning { get; private set; }

        protected override void EnableTimer() => IsRunning = true;

        protected override void DisableTimer() => IsRunning = false;

        public void Tick(long milliseconds) => SendSignals(milliseconds);

        public void FinishAll() => SendFinish();
    }
}
