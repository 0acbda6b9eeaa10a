// Phone stand-in: the headless Xamarin.Forms platform. One UI thread (the thread that starts the host) with a work
// queue that Device.BeginInvokeOnMainThread and awaited continuations post to, a ticker that finishes animations at
// once, timers, phone font sizes and the system resources a real platform registers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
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

namespace AppTrainer.Host
{
    /// <summary>
    /// The UI thread's queue and SynchronizationContext: posts from any thread are run by RunUntilIdle on the UI thread.
    /// async void handlers are counted (OperationStarted/Completed) so WaitIdle knows work is still pending.
    /// </summary>
    public sealed class UiDispatcher : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();
        readonly Thread _thread = Thread.CurrentThread;
        int _operations;

        public long LastPostTicks { get; private set; } = Environment.TickCount64;
        public int PendingOperations => Volatile.Read(ref _operations);
        public bool IsUiThread => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue)
            {
                _queue.Enqueue((d, state));
                LastPostTicks = Environment.TickCount64;
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref _operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        /// <summary>Runs the queued work items (and what they post) until the queue is empty; true if anything ran.</summary>
        public bool RunPending()
        {
            bool ran = false;
            while (true)
            {
                (SendOrPostCallback, object) item;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        return ran;
                    item = _queue.Dequeue();
                }
                ran = true;
                item.Item1(item.Item2);
            }
        }

        public bool HasPending
        {
            get { lock (_queue) return _queue.Count > 0; }
        }
    }

    /// <summary>Work outside the UI queue that will post back: web requests in flight (HttpClient's activities) and
    /// background work that the app started, i.e. threads that now run with the execution context that flowed from the
    /// UI thread (Task.Run bodies and the continuations of what they await). A pending timer is not work.</summary>
    public sealed class BackgroundWork
    {
        static int _requests;
        static readonly ActivityListener Requests = new ActivityListener
        {
            ShouldListenTo = source => source.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.PropagationData,
            ActivityStarted = activity => Interlocked.Increment(ref _requests),
            ActivityStopped = activity => Interlocked.Decrement(ref _requests),
        };
        static readonly AsyncLocal<BackgroundWork> Owner = new AsyncLocal<BackgroundWork>(OnOwnerChanged);
        readonly UiDispatcher _dispatcher;
        int _running;

        static BackgroundWork() => ActivitySource.AddActivityListener(Requests);

        /// <summary>Starts counting the work that the calling thread (the UI thread) starts from now on.</summary>
        public BackgroundWork(UiDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            Owner.Value = this;
        }

        public long LastActivityTicks { get; private set; } = Environment.TickCount64;

        /// <summary>Looks at the work in flight; LastActivityTicks becomes now while a request or background work runs.</summary>
        public void Poll()
        {
            if (Volatile.Read(ref _requests) > 0 || Volatile.Read(ref _running) > 0)
                LastActivityTicks = Environment.TickCount64;
        }

        static void OnOwnerChanged(AsyncLocalValueChangedArgs<BackgroundWork> args)
        {
            if (!args.ThreadContextChanged)
                return;
            args.PreviousValue?.Count(-1);
            args.CurrentValue?.Count(1);
        }

        void Count(int change)
        {
            if (!_dispatcher.IsUiThread)
                Interlocked.Add(ref _running, change);
        }
    }

    /// <summary>Finishes every running animation at once when the UI queue runs (bounded, so repeating animations end).</summary>
    sealed class InstantTicker : Ticker
    {
        bool _enabled;

        protected override void EnableTimer() => _enabled = true;
        protected override void DisableTimer() => _enabled = false;

        public bool Pump(ref int budget)
        {
            if (!_enabled || budget <= 0)
                return false;
            budget--;
            SendFinish();
            return true;
        }
    }

    /// <summary>The IPlatformServices of an Android phone without a screen.</summary>
    public sealed class Platform : IPlatformServices, ISystemResourcesProvider
    {
        public const double ScreenWidth = 411, ScreenHeight = 731;
        static readonly HttpClient Http = new HttpClient();
        readonly InstantTicker _ticker = new InstantTicker();
        readonly List<Assembly> _assemblies = new List<Assembly>();

        public UiDispatcher Dispatcher { get; } = new UiDispatcher();
        public BackgroundWork Background { get; private set; }
        public bool QuitRequested { get; private set; }
        public OSAppTheme Theme { get; set; } = OSAppTheme.Light;

        /// <summary>Installs the platform on the calling thread, which becomes the UI thread.</summary>
        public static Platform Install(params Assembly[] appAssemblies)
        {
            var platform = new Platform();
            platform._assemblies.AddRange(appAssemblies.Append(typeof(Platform).Assembly).Where(a => a != null).Distinct());
            SynchronizationContext.SetSynchronizationContext(platform.Dispatcher);
            platform.Background = new BackgroundWork(platform.Dispatcher);
            Device.PlatformServices = platform;
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(platform._ticker);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            return platform;
        }

        /// <summary>Runs queued work, awaited continuations and animations until nothing is left to run now.</summary>
        public void RunUntilIdle()
        {
            int animationBudget = 100;
            while (Dispatcher.RunPending() | _ticker.Pump(ref animationBudget))
            {
            }
        }

        public bool IsInvokeRequired => !Dispatcher.IsUiThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => Theme;

        public void BeginInvokeOnMainThread(Action action) => Dispatcher.Post(_ => action(), null);

        public Ticker CreateTicker() => _ticker;

        public Assembly[] GetAssemblies() => _assemblies.ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the phone stand-in");

        public void OpenUriAction(Uri uri) => Services.Record("open uri: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => QuitRequested = true;

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
