// Stand-in for the phone platform's services (Device.PlatformServices): a main thread that runs
// what is handed to it in turn, the app's image store in a folder, and plain HTTP.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MeldeVio
{
    public class PhonePlatform : IPlatformServices
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread main;

        public PhonePlatform(string runtimePlatform)
        {
            RuntimePlatform = runtimePlatform;
            main = new Thread(Loop) { IsBackground = true, Name = "main" };
            main.Start();
        }

        public string RuntimePlatform { get; }
        public bool IsInvokeRequired => Thread.CurrentThread != main;
        /// <summary>
        /// This stub always gives Unspecified, whereas a real platform reports the system's light
        /// or dark theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public void BeginInvokeOnMainThread(Action action) => queue.Add(action);

        private void Loop()
        {
            // Awaits on the main thread go on there, as on a phone.
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("unhandled on the main thread: " + e);
                }
            }
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption
            return new double[] { 14, 10, 12, 16, 20, 14, 30, 24, 16, 12 }[(int)size];
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await client.GetAsync(uri, cancellationToken);
            return await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync(cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(Path.GetTempPath(), "MeldeVio.Phone"));

        /// <summary>
        /// This throws here, so any animation fails on this phone; the platforms of Xamarin.Forms
        /// give a ticker that drives animations.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("The phone stand-in draws no animations.");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException("The phone stand-in lays nothing out.");

        public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);

        /// <summary>
        /// This throws here, unlike a real platform, which calls the callback at each interval
        /// until it returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException("The app starts no timer.");

        public void QuitApplication() => Environment.Exit(0);

        private class MainThreadContext : SynchronizationContext
        {
            private readonly PhonePlatform platform;

            public MainThreadContext(PhonePlatform platform)
            {
                this.platform = platform;
            }

            public override void Post(SendOrPostCallback callback, object state) => platform.BeginInvokeOnMainThread(() => callback(state));
        }

        /// <summary>
        /// The app's own store (UriImageSource caches images in it), kept in a folder.
        /// </summary>
        private class FolderStore : IIsolatedStorageFile
        {
            private readonly string root;

            public FolderStore(string root)
            {
                this.root = root;
                Directory.CreateDirectory(root);
            }

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(root, path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(root, path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(root, path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
        }
    }
}
