using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppTrainer.Core.DataControllerCore;
using AppTrainer.DataController;
using AppTrainer.Host;
using AppTrainer.VOs;
using AppTrainer.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppTrainer.Tests
{
    /// <summary>
    /// One test's world: the stand-in server on a loopback port and a fresh phone (data folder) that
    /// starts the real App through the host, as `dotnet run --project stubs/Host` does.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        public WebApplication Server { get; }

        public TrainerStore Store { get; }

        public string Url { get; }

        public string Data { get; } = Path.Combine(Path.GetTempPath(), "apptrainer-test-" + Guid.NewGuid().ToString("N"));

        public Screen Screen { get; private set; }

        public Phone()
        {
            Server = ServerApp.Build(new[] { "--urls", "https://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning" });
            // The server runs off the phone's UI thread, whose dispatcher only runs while the screen waits.
            Task.Run(() => Server.StartAsync()).GetAwaiter().GetResult();
            Url = Server.Urls.First().Replace("127.0.0.1", "localhost");
            Store = Server.Services.GetRequiredService<TrainerStore>();
            Environment.SetEnvironmentVariable("APPTRAINER_DATA", Data);
            ForgetProcessState();
        }

        /// <summary>Starts (or, after a first start, restarts) the app; the intro of a first start is closed.</summary>
        public Screen Start(bool closeIntro = true)
        {
            ForgetProcessState();
            Screen = HostApp.Start(Data);
            if (closeIntro && Screen.Shows("title: Introduction"))
                Screen.Back();
            return Screen;
        }

        /// <summary>Signs in through the login page's own fields and button.</summary>
        public Screen SignIn(string user, string password = null, bool rememberMe = false)
        {
            if (Screen == null)
                Start();
            Screen.Type("entry: (Username)", user);
            Screen.Type("entry: (Password)", password ?? user);
            Screen.Type("entry: https://", Url);
            if (rememberMe)
                Screen.Tap("Remember me");
            Screen.Tap("button: Login");
            return Screen;
        }

        /// <summary>An incoming push (the host's `push`). While the app's own background log check still runs, the log's
        /// guard skips the push's check and no notification comes: the push is then delivered again.</summary>
        public InstantNotification Push(string type, string payload)
        {
            InstantNotification notification = null;
            for (int i = 0; i < 50 && (notification = HostApp.Push(type, payload)) == null; i++)
                Thread.Sleep(100);
            return notification;
        }

        /// <summary>What a process restart forgets: the app's singletons and the stand-ins' loaded files.</summary>
        static void ForgetProcessState()
        {
            SetStatic(typeof(DataManagerCore), "_instance");
            SetStatic(typeof(DataUiManager), "_instance");
            SetStatic(typeof(Akavache.BlobCache), "_userAccount");
            SetStatic(typeof(Plugin.Settings.CrossSettings), "_current");
            var clear = typeof(Xamarin.Forms.MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            clear.Invoke(clear.IsStatic ? null : Xamarin.Forms.MessagingCenter.Instance, null); // old pages' subscriptions
        }

        static void SetStatic(Type type, string field) =>
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, null);

        public void Dispose()
        {
            // The app's background work of this test ends before the next test's phone starts.
            Screen?.WaitIdle();
            Task.Run(() => Server.StopAsync()).GetAwaiter().GetResult();
            SynchronizationContext.SetSynchronizationContext(null);
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
