// Phone stand-in: start-up as on the phone (platform, registrations, App, OnStart) and the command loop on standard
// input: show, tap N, type N TEXT, back, answer TEXT, scan TEXT, photo FILE, push TYPE PAYLOAD, quit.
using System;
using System.IO;
using System.Reflection;

using Xamarin.Forms;

namespace AppTrainer.Host
{
    public static class HostApp
    {
        static Screen _previous;

        /// <summary>Starts the app as the phone does, on the calling thread (which becomes the UI thread; call the
        /// returned Screen from it). dataFolder defaults to $APPTRAINER_DATA, else ~/.local/share/AppTrainer, and is
        /// exported as $APPTRAINER_DATA for the other stand-ins. createApp defaults to AppTrainer's App.</summary>
        public static Screen Start(string dataFolder = null, Func<Application> createApp = null)
        {
            dataFolder = Services.DataFolder(dataFolder);
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("APPTRAINER_DATA", dataFolder);
            if (_previous != null)
            {
                MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(_previous, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.ActionSheetArguments>(_previous, Page.ActionSheetSignalName);
            }

            Assembly appAssembly = AppAssembly;
            var platform = Platform.Install(appAssembly, createApp?.Method.DeclaringType?.Assembly);
            Services.Register(dataFolder, appAssembly);
            var screen = _previous = new Screen(platform);

            Application app = createApp != null ? createApp() : CreateApp();
            Application.Current = app;
            app.SendStart();
            screen.WaitIdle();
            return screen;
        }

        static Assembly AppAssembly => typeof(AppTrainer.Interfaces.IFileStorage).Assembly;

        // Until AppTrainer.App compiles, it is created by name; once it does this can read: return new AppTrainer.App();
        static Application CreateApp() => (Application)Activator.CreateInstance(AppAssembly.GetType("AppTrainer.App", true));

        /// <summary>The QR scanner's camera reads text (wired to the scanner stand-in after the merge).</summary>
        public static void Scan(string text) => Console.WriteLine("scan: not available yet");

        /// <summary>The next camera or gallery pick returns this file (wired to the media stand-in after the merge).</summary>
        public static void Photo(string file) => Console.WriteLine("photo: not available yet");

        /// <summary>An incoming push notification (wired to PushHelper after the merge).</summary>
        public static void Push(string type, string payload) => Console.WriteLine("push: not available yet");
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var screen = HostApp.Start();
            Console.WriteLine(screen);
            string line;
            while (!screen.Platform.QuitRequested && (line = Console.ReadLine()) != null)
            {
                string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                string rest = parts.Length > 1 ? parts[1] : "";
                try
                {
                    switch (parts[0])
                    {
                        case "show":
                            break;
                        case "tap":
                            screen.Tap(int.Parse(rest));
                            break;
                        case "type":
                            string[] typed = rest.Split(' ', 2);
                            screen.Type(int.Parse(typed[0]), typed.Length > 1 ? typed[1] : "");
                            break;
                        case "back":
                            screen.Back();
                            break;
                        case "answer":
                            screen.Answer(rest);
                            break;
                        case "scan":
                            HostApp.Scan(rest);
                            break;
                        case "photo":
                            HostApp.Photo(rest);
                            break;
                        case "push":
                            string[] push = rest.Split(' ', 2);
                            HostApp.Push(push[0], push.Length > 1 ? push[1] : "");
                            break;
                        case "quit":
                            return;
                        default:
                            Console.WriteLine("commands: show, tap N, type N TEXT, back, answer TEXT, scan TEXT, photo FILE, push TYPE PAYLOAD, quit");
                            continue;
                    }
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException)
                {
                    Console.WriteLine("! " + e.Message.Split('\n')[0]);
                }
                screen.WaitIdle();
                Console.WriteLine(screen);
            }
        }
    }
}
