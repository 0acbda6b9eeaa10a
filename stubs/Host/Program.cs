// Phone stand-in: start-up as on the phone (platform, registrations, App, OnStart) and the command loop on standard
// input: show, tap N, type N TEXT, swipe N left|right, back, answer TEXT, scan TEXT, photo FILE, push TYPE PAYLOAD, quit.
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;

using Akavache;

using AppTrainer.Helpers;
using AppTrainer.VOs;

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

            // The phone's push registration keeps its token where the app reads it.
            if (BlobCache.UserAccount.GetObject<string>("trainer_push_token").Catch(Observable.Return<string>(null)).Wait() == null)
                BlobCache.UserAccount.InsertObject("trainer_push_token", "phone-" + Guid.NewGuid().ToString("N")).Wait();

            Application app = createApp != null ? createApp() : CreateApp();
            Application.Current = app;
            app.SendStart();
            screen.WaitIdle();
            return screen;
        }

        static Assembly AppAssembly => typeof(AppTrainer.Interfaces.IFileStorage).Assembly;

        static Application CreateApp() => new AppTrainer.App();

        /// <summary>The QR scanner's camera reads text.</summary>
        public static void Scan(string text) => Console.WriteLine("[phone] scanner read the text (" + ZXing.Net.Mobile.Forms.ZXingScannerView.Scan(text) + " scanner(s) open)");

        /// <summary>The next camera or gallery pick returns this file.</summary>
        public static void Photo(string file) => Plugin.Media.CrossMedia.NextPhotoPath = file;

        /// <summary>A tap on the app's notification of this type ("message", "appointment"): the phone keeps the type
        /// where MainPage reads it when it is built (the app starts, or is started again, next).</summary>
        public static void OpenNotification(string type) => Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(Register.PUSH_MESSAGE_TYPE, type);

        /// <summary>An incoming push notification, handed to the app as the phone's push receiver does; the notification it
        /// builds is what the phone would show.</summary>
        public static InstantNotification Push(string type, string payload)
        {
            // The phone's push receiver runs off the UI thread.
            var notification = System.Threading.Tasks.Task.Run(() => new PushHelper().Synchronize(new PushData { Type = type, Payload = payload })).GetAwaiter().GetResult();
            Console.WriteLine("[phone] notification: " + notification?.Title + " " + notification?.Content);
            return notification;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            // `--notification TYPE`: the app starts from a tap on its notification of that type.
            if (args.Length == 2 && args[0] == "--notification")
                HostApp.OpenNotification(args[1]);
            // `--notifications-denied`: the phone's settings do not allow the app's notifications.
            Notifications.Allowed = !args.Contains("--notifications-denied");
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
                        case "swipe":
                            string[] swipe = rest.Split(' ', 2);
                            string direction = swipe.Length > 1 ? swipe[1].Trim() : "";
                            if (direction != "left" && direction != "right")
                                throw new ArgumentException("swipe N left|right");
                            screen.Swipe(int.Parse(swipe[0]), direction == "left");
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
                            Console.WriteLine("commands: show, tap N, type N TEXT, swipe N left|right, back, answer TEXT, scan TEXT, photo FILE, push TYPE PAYLOAD, quit");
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
