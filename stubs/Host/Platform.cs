// Phone-platform stand-in: the device services Xamarin.Forms asks a phone for. One main thread
// runs a queue (with a SynchronizationContext, so async continuations come back to it), timers
// post to it, and Application.Properties are kept in a file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public Thread Thread { get; private set; }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) d(state);
            else
            {
                using (var done = new ManualResetEventSlim())
                {
                    queue.Add(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
        }

        public void Invoke(Action action) => queue.Add(action);

        /// <summary>Runs the queue on the calling thread until Stop.</summary>
        public void Run()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Console.Error.WriteLine("Unhandled: " + ex); }
            }
        }

        public void Stop() => queue.CompleteAdding();
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainThread main;
        public PlatformServices(MainThread main) { this.main = main; }

        public bool IsInvokeRequired => Thread.CurrentThread != main.Thread;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => "Host";
        public void BeginInvokeOnMainThread(Action action) => main.Invoke(action);
        public Ticker CreateTicker() => new HostTicker(main);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Real phone platforms hash with MD5, but here both hash methods give the hex of
        /// string.GetHashCode, which on .NET Core can differ from one run to the next.
        /// </summary>
        public string GetHash(string input) => input.GetHashCode().ToString("x");
        public string GetMD5Hash(string input) => GetHash(input);
        /// <summary>
        /// Every named colour comes back as Color.Default, where a phone looks it up in its own
        /// palette.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 28;
                default: return 16;
            }
        }
        /// <summary>
        /// Every native view measures 100 by 20 whatever the constraints, where a phone measures
        /// its real control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Console.WriteLine("Open: " + uri);
        public void QuitApplication() => main.Stop();
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Invoke(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
        }
    }

    class HostTicker : Ticker
    {
        readonly MainThread main;
        Timer timer;
        public HostTicker(MainThread main) { this.main = main; }
        protected override void EnableTimer() => timer = new Timer(_ => main.Invoke(() => SendSignals()), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Keeps Application.Properties in a JSON file.</summary>
    class FileDeserializer : IDeserializer
    {
        public static string Path = "properties.json";

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(Path)
                ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Path))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(Path, Newtonsoft.Json.JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }
}
