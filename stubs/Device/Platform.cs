// Stand-in for the Xamarin.Forms Android platform: the main thread's queue and timers, the runtime platform, the
// phone idiom and the system resources that a Forms application needs. There is no renderer: nothing is drawn.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NewsDevice
{
    /// <summary>
    /// The main thread: actions posted from any thread and timers run here, one at a time, while
    /// RunFor or RunUntilIdle is pumping.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly object gate = new object();
        readonly Queue<Action> actions = new Queue<Action>();
        readonly List<(long due, TimeSpan interval, Func<bool> callback)> timers = new List<(long, TimeSpan, Func<bool>)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        public Thread Thread { get; private set; }
        /// <summary>Runs after every action, so the host can follow what it changed.</summary>
        public Action AfterEach;

        public override void Post(SendOrPostCallback callback, object state)
        {
            Post(() => callback(state));
        }

        public void Post(Action action)
        {
            lock (gate)
            {
                actions.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add((clock.ElapsedMilliseconds + (long)interval.TotalMilliseconds, interval, callback));
                Monitor.PulseAll(gate);
            }
        }

        public void RunFor(TimeSpan time)
        {
            long end = clock.ElapsedMilliseconds + (long)time.TotalMilliseconds;
            while (true)
            {
                RunUntilIdle();
                lock (gate)
                {
                    long wait = Math.Min(end, nextTimer()) - clock.ElapsedMilliseconds;
                    if (clock.ElapsedMilliseconds >= end)
                    {
                        return;
                    }
                    if (actions.Count == 0 && wait > 0)
                    {
                        Monitor.Wait(gate, (int)wait);
                    }
                }
            }
        }

        /// <summary>
        /// Runs what is queued, and the timers that are due, until nothing is left to do now.
        /// </summary>
        public void RunUntilIdle()
        {
            Thread = Thread.CurrentThread;
            SynchronizationContext caller = Current;
            SetSynchronizationContext(this);
            try
            {
                runReady();
            }
            finally
            {
                SetSynchronizationContext(caller);
            }
        }

        void runReady()
        {
            while (true)
            {
                Action next = null;
                lock (gate)
                {
                    if (actions.Count > 0)
                    {
                        next = actions.Dequeue();
                    }
                    else
                    {
                        int index = timers.FindIndex(t => t.due <= clock.ElapsedMilliseconds);
                        if (index < 0)
                        {
                            return;
                        }
                        var timer = timers[index];
                        timers.RemoveAt(index);
                        next = () =>
                        {
                            if (timer.callback())
                            {
                                StartTimer(timer.interval, timer.callback);
                            }
                        };
                    }
                }
                // The exception is caught and the loop carries on in this stub, unlike Android,
                // where an exception left unhandled on the main thread ends the app.
                try
                {
                    next();
                    AfterEach?.Invoke();
                }
                catch (Exception e)
                {
                    // The app goes on after what an action threw, which is printed.
                    Console.Error.WriteLine("error: " + e);
                }
            }
        }

        long nextTimer()
        {
            long next = long.MaxValue;
            foreach (var timer in timers)
            {
                next = Math.Min(next, timer.due);
            }
            return next;
        }
    }

    public class PlatformServices : IPlatformServices
    {
        static readonly HttpClient client = new HttpClient();
        // Work started for one loop keeps reaching that loop, even once another has replaced it.
        static readonly AsyncLocal<MainLoop> flowLoop = new AsyncLocal<MainLoop>();
        readonly MainLoop loop;

        public PlatformServices(MainLoop loop)
        {
            this.loop = loop;
            flowLoop.Value = loop;
        }

        MainLoop target => flowLoop.Value ?? loop;

        /// <summary>
        /// Before RunUntilIdle first runs, loop.Thread is null, so every thread counts as needing
        /// an invoke, the one that will pump included, whereas Android checks for its main looper.
        /// </summary>
        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;

        public string RuntimePlatform => Xamarin.Forms.Device.Android;

        /// <summary>
        /// Always Light in this stub; the Android platform follows the night mode of the phone's
        /// configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            target.Post(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            target.StartTimer(interval, callback);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return client.GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new AppStorage();
        }

        /// <summary>
        /// The URI is only printed here; the Android platform opens it in another app through a
        /// view intent.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("browser: " + uri);
        }

        public void QuitApplication()
        {
        }

        /// <summary>
        /// Nothing is drawn, so a view has no size of its own beyond what it requests.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // The constraints are ignored and the size is always zero, while on Android the view's
            // renderer measures it within them.
            return new SizeRequest(Size.Zero);
        }
    }

    /// <summary>
    /// Drives Forms animations from the main loop, a frame every 16 ms.
    /// </summary>
    class LoopTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (enabled)
                {
                    SendSignals();
                }
                return enabled;
            });
        }

        protected override void DisableTimer()
        {
            enabled = false;
        }
    }

    /// <summary>
    /// The app's own storage: a folder in its data folder, as on the phone.
    /// </summary>
    class AppStorage : IIsolatedStorageFile
    {
        readonly string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), ".isolated");

        string full(string path)
        {
            return Path.Combine(root, path);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(full(path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(full(path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(full(path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return OpenFileAsync(path, mode, access, FileShare.Read);
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(full(path)));
            return Task.FromResult<Stream>(new FileStream(full(path), mode, access, share));
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Empty in this stub, while the Android provider fills in the Device.Styles entries
            // such as the title, body and caption styles, so a lookup of those styles finds
            // nothing here.
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// A phone screen of 1080x1920 px at density 3, upright.
    /// </summary>
    class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Screen.WidthPx, Screen.HeightPx);
        public override Size ScaledScreenSize => new Size(Screen.WidthPx / Screen.Density, Screen.HeightPx / Screen.Density);
        public override double ScalingFactor => Screen.Density;
    }
}
