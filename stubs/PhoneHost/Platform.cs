// Stands in for the phone's Xamarin.Forms platform: the main (UI) thread with its work queue and
// SynchronizationContext, timers, the animation ticker, screen metrics and system resources.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    /// <summary>
    /// The phone's main thread: one thread running posted work in order. Async continuations,
    /// BeginInvokeOnMainThread, timers and the animation ticker all come back to it.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly HashSet<Timer> timers = new HashSet<Timer>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Thread thread;
        readonly Action<Exception> onError;
        int pending;
        long lastActivity;

        public MainLoop(Action<Exception> onError)
        {
            this.onError = onError;
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
            Active = this;
        }

        /// <summary>The running main thread (one phone at a time).</summary>
        public static MainLoop Active { get; private set; }

        /// <summary>Runs on the main thread after each piece of work (the renderers' page events).</summary>
        public Action AfterEach { get; set; }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state), true);

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Queues work; activity=false for the animation ticker, which does not keep the phone busy.</summary>
        public void Enqueue(Action action, bool activity)
        {
            lock (queue)
            {
                if (queue.IsAddingCompleted)
                    return;
                Interlocked.Increment(ref pending);
                if (activity)
                    Touch();
                queue.Add(action);
            }
        }

        /// <summary>Runs action on the main thread and waits for it; its exception is rethrown here.</summary>
        public void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, true);
                if (!done.Wait(TimeSpan.FromSeconds(60)))
                    throw new TimeoutException("The main thread did not answer within 60 s.");
            }
            error?.Throw();
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = default;
            Invoke(() => { result = func(); });
            return result;
        }

        /// <summary>Device.StartTimer: callback runs on the main thread every interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Enqueue(() =>
            {
                bool again = false;
                try
                {
                    again = callback();
                }
                finally
                {
                    lock (timers)
                    {
                        if (again && timers.Contains(timer))
                            timer.Change(interval, Timeout.InfiniteTimeSpan);
                        else if (timers.Remove(timer))
                            timer.Dispose();
                    }
                }
            }, true));
            lock (timers)
            {
                timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Waits until the phone is idle: nothing queued, no HTTP request open, and for quietMs
        /// nothing posted, no thread-pool work waiting and no request ended (a running animation
        /// is waited for up to 3 s more). False after capMs.
        /// </summary>
        public bool WaitIdle(int quietMs = 250, int capMs = 10000)
        {
            long start = clock.ElapsedMilliseconds;
            while (true)
            {
                if (ThreadPool.PendingWorkItemCount > 0 && !PhoneTicker.Running)
                    Touch();
                long now = clock.ElapsedMilliseconds;
                long quiet = now - Interlocked.Read(ref lastActivity);
                if (Volatile.Read(ref pending) == 0 && HttpWatch.InFlight <= 0 && quiet >= quietMs
                    && (!PhoneTicker.Running || quiet >= 3000))
                    return true;
                if (now - start > capMs || thread.ThreadState.HasFlag(System.Threading.ThreadState.Stopped))
                    return false;
                Thread.Sleep(10);
            }
        }

        /// <summary>Ends the main thread; work posted afterwards is dropped.</summary>
        public void Stop()
        {
            lock (queue)
                queue.CompleteAdding();
            lock (timers)
            {
                foreach (var timer in timers)
                    timer.Dispose();
                timers.Clear();
            }
            if (!IsMainThread)
                thread.Join(TimeSpan.FromSeconds(10));
            if (Active == this)
                Active = null;
        }

        internal void Touch() => Interlocked.Exchange(ref lastActivity, clock.ElapsedMilliseconds);

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    AfterEach?.Invoke();
                }
                catch (Exception e)
                {
                    onError(e);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }
    }

    /// <summary>
    /// The Forms platform services of an Android phone, without drawing: main thread dispatch,
    /// timers, the ticker, named sizes and colours, streams over HTTP and opening URIs.
    /// </summary>
    sealed class PhonePlatform : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        static readonly Lazy<IIsolatedStorageFile> Store = new Lazy<IIsolatedStorageFile>(() => new AppStore());
        static bool installed;

        public static readonly List<string> OpenedUris = new List<string>();

        public bool IsInvokeRequired => MainLoop.Active?.IsMainThread == false;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        /// <summary>Sets the Forms statics once per process.</summary>
        public static void Install()
        {
            if (installed)
                return;
            installed = true;
            Device.PlatformServices = new PhonePlatform();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            new HttpWatch();
        }

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Active?.Enqueue(action, true);

        public Ticker CreateTicker() => new PhoneTicker();

        // The app's assembly is named even before anything has loaded it, so that its
        // [assembly: Dependency] attributes are found.
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies()
            .Append(typeof(obroza.App).Assembly).Distinct().ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        // Android's sizes in device-independent units.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => Store.Value;

        public void OpenUriAction(Uri uri)
        {
            lock (OpenedUris)
                OpenedUris.Add(uri.ToString());
            Console.WriteLine("[phone opens " + uri + " in the browser]");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback) => MainLoop.Active?.StartTimer(interval, callback);

        public void QuitApplication() => Console.WriteLine("[the app asks to quit]");

        // Nothing is drawn, so native views have no size of their own.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    /// <summary>The app's private storage (Forms caches downloaded images there): a temp folder per process.</summary>
    sealed class AppStore : IIsolatedStorageFile
    {
        readonly string root = Directory.CreateTempSubdirectory("phone-store-").FullName;

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));

        string Full(string path) => Path.Combine(root, path);
    }

    /// <summary>The screen: 1080 x 1920 px at density 3 (360 x 640 units), portrait.</summary>
    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>The system resources Forms merges into the application's resources (none here).</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The animation ticker: signals every 16 ms on the main thread while animations run.
    /// </summary>
    sealed class PhoneTicker : Ticker
    {
        Timer timer;
        int queued;

        public static bool Running { get; private set; }

        protected override void EnableTimer()
        {
            Running = true;
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref queued, 1) == 0)
                    MainLoop.Active?.Enqueue(() =>
                    {
                        queued = 0;
                        if (Running)
                            SendSignals();
                    }, false);
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            Running = false;
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>Counts open HTTP requests of the process, so that idle waits for their answers.</summary>
    sealed class HttpWatch : EventListener
    {
        static int inFlight;

        public static int InFlight => Volatile.Read(ref inFlight);

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http")
                EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart")
                Interlocked.Increment(ref inFlight);
            else if (e.EventName == "RequestStop")
            {
                Interlocked.Decrement(ref inFlight);
                MainLoop.Active?.Touch();
            }
        }
    }
}
