// Stand-in for the phone's platform: what Xamarin.Forms asks of a platform (Device.PlatformServices, Device.Info, system styles).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MELREVIO.Host
{
    /// <summary>Device.PlatformServices of an Android phone whose main thread is the host's UI thread.</summary>
    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient _http = new HttpClient();
        readonly UiThread _ui;
        readonly string _dataDir;
        readonly Action<string> _notice;

        public PlatformServices(UiThread ui, string dataDir, Action<string> notice)
        {
            _ui = ui;
            _dataDir = dataDir;
            _notice = notice;
        }

        public bool IsInvokeRequired => !_ui.IsUiThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, whatever the system is set to; on Android, Xamarin.Forms
        /// takes the requested theme from the system's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _ui.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _ui.StartTimer(interval, callback);

        public Ticker CreateTicker() => new HostTicker(_ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's named sizes, in points.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 18;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default:
                    if (typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType)
                        || typeof(SearchBar).IsAssignableFrom(targetElementType))
                        return 18;
                    return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => _http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStore(Path.Combine(_dataDir, "IsolatedStorage"));

        /// <summary>
        /// Only passes a message to the notice callback, so no other app is started; on Android
        /// this opens the URI in the app that handles it.
        /// </summary>
        public void OpenUriAction(Uri uri) => _notice("opened " + uri);

        public void QuitApplication() => _notice("the app quit");

        /// <summary>No renderer measures anything here: the text screen has no layout.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    /// <summary>Animation ticks every 16 ms on the UI thread while Xamarin.Forms asks for them.</summary>
    sealed class HostTicker : Ticker
    {
        readonly UiThread _ui;
        bool _enabled;

        public HostTicker(UiThread ui)
        {
            _ui = ui;
        }

        protected override void EnableTimer()
        {
            _enabled = true;
            _ui.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (_enabled)
                    SendSignals();
                return _enabled;
            });
        }

        protected override void DisableTimer()
        {
            _enabled = false;
        }
    }

    /// <summary>The phone's screen: 1080 x 2220 pixels at scale 2.625, portrait.</summary>
    sealed class HostDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Size, density and orientation are fixed and never change in this stub, unlike on
        /// Android, where they follow the real display and change when the phone is rotated.
        /// </summary>
        public const double PixelWidth = 1080, PixelHeight = 2220, Density = 2.625;

        public HostDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(PixelWidth, PixelHeight);

        public override Size ScaledScreenSize => new Size(PixelWidth / Density, PixelHeight / Density);

        public override double ScalingFactor => Density;
    }

    /// <summary>The system styles (Device.Styles keys) an Android platform provides.</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(16);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }

        static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    /// <summary>The app's private storage, a folder in the data folder.</summary>
    sealed class IsolatedStore : IIsolatedStorageFile
    {
        readonly string _root;

        public IsolatedStore(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
