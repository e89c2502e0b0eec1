// Stand-in for the phone and for Xamarin.Forms' platform, which can't run here: it dispatches to
// its own main thread, answers the platform calls that the app makes, prints each page it would
// show and the URIs it would open, and renders nothing.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Welritec.SCMS.Apps;

namespace Welritec.SCMS.Phone
{
    public static class Phone
    {
        public static App App { get; private set; }

        /// <summary>
        /// Starts the app as the phone does: the platform first, then App and its start.
        /// </summary>
        public static App Start()
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IFileHelper, FileHelper>();
            App = new App();
            App.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show(App.MainPage);
            };
            Show(App.MainPage);
            App.SendStart();
            return App;
        }

        /// <summary>
        /// What a renderer would do when a page comes on screen: follow its navigation, and make
        /// the page that shows appear.
        /// </summary>
        static void Show(Page page)
        {
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) => Show(navigation.CurrentPage);
                navigation.Popped += (sender, e) => Show(navigation.CurrentPage);
                Show(navigation.CurrentPage);
            }
            else if (page is FlyoutPage flyout)
            {
                flyout.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(FlyoutPage.Detail))
                        Show(flyout.Detail);
                };
                Show(flyout.Detail);
            }
            else if (page != null)
            {
                Console.WriteLine($"[page] {page.GetType().Name}: {page.Title}");
                page.SendAppearing();
            }
        }

        static void Main()
        {
            Start();
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
        }
    }

    class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename) => Path.Combine(FileSystem.AppDataDirectory, filename);
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary, so none of the system styles that Xamarin.Forms provides on
        /// a device exist here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class PlatformServices : IPlatformServices
    {
        readonly BlockingCollection<Action> mainQueue = new BlockingCollection<Action>();
        readonly Thread mainThread;

        public PlatformServices()
        {
            mainThread = new Thread(() =>
            {
                // As on a phone's UI thread, an await begun here goes on here.
                SynchronizationContext.SetSynchronizationContext(new MainContext(mainQueue));
                foreach (var action in mainQueue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Console.Error.WriteLine(e); }
                }
            }) { IsBackground = true, Name = "Main" };
            mainThread.Start();
        }

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, whereas a device reports its own theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => mainQueue.Add(action);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// Gives fixed sizes for every element type, whereas Xamarin.Forms on a device takes them
        /// from the platform.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20, _ => 14 };

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

        class MainContext : SynchronizationContext
        {
            readonly BlockingCollection<Action> queue;

            public MainContext(BlockingCollection<Action> queue) => this.queue = queue;

            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // The callback runs on a thread-pool thread, unlike Xamarin.Forms on a device, which
            // calls it on the main thread.
            Task.Run(async () =>
            {
                do await Task.Delay(interval);
                while (callback());
            });
        }

        /// <summary>
        /// These throw, whereas Xamarin.Forms' platform services on a device return real values.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
    }
}
