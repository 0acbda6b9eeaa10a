// Phone stand-in: the app's DependencyService implementations (what the Android project provides on a phone).
// Bundled files (assets) are read from the app's output folder; saved files live in the data folder's files/ subfolder.
// What the phone would show outside the app (toasts, opened documents, status bar, settings) is printed and recorded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

using AppTrainer.Helpers;
using AppTrainer.Interfaces;

using Xamarin.Forms;

namespace AppTrainer.Host
{
    /// <summary>
    /// Registers one shared instance per app service interface with Xamarin.Forms DependencyService
    /// and hooks the Launcher and Share events, so Register has to run before the app resolves any
    /// of these services. Calling Register again replaces the instances, and the Launcher and Share
    /// handlers are removed before they are added, so they are attached only once. Several services
    /// report through Record, which appends to the shared Events list under a lock and, while Print
    /// is true, also writes the text to the console after "[phone] ". Brightness and status bar
    /// colour only live in memory, and the version name and code come from the app assembly's
    /// version, read once in the constructor.
    /// </summary>
    public static class Services
    {
        /// <summary>Everything the phone showed outside the app, in order (toasts, opened files, URIs, ...).</summary>
        public static readonly List<string> Events = new List<string>();

        public static bool Print { get; set; } = true;

        public static void Record(string text)
        {
            lock (Events)
                Events.Add(text);
            if (Print)
                Console.WriteLine("[phone] " + text);
        }

        /// <summary>The data folder: the given one, else $APPTRAINER_DATA, else ~/.local/share/AppTrainer.</summary>
        public static string DataFolder(string dataFolder = null)
        {
            return dataFolder
                ?? Environment.GetEnvironmentVariable("APPTRAINER_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "AppTrainer");
        }

        public static void Register(string dataFolder, Assembly appAssembly)
        {
            DependencyService.RegisterSingleton<IFileStorage>(new FileStorage(Path.Combine(dataFolder, "files")));
            DependencyService.RegisterSingleton<ILocale>(new Locale());
            DependencyService.RegisterSingleton<IDeviceSettings>(new DeviceSettings());
            DependencyService.RegisterSingleton<IStatusBarStyleManager>(new StatusBarStyleManager());
            DependencyService.RegisterSingleton<IBaseUrl>(new BaseUrl());
            DependencyService.RegisterSingleton<ISystemInformation>(new SystemInformation(appAssembly));
            DependencyService.RegisterSingleton<IBrightnessService>(new BrightnessService());
            DependencyService.RegisterSingleton<IDocumentViewer>(new DocumentViewer());
            DependencyService.RegisterSingleton<IMessage>(new Message());
            DependencyService.RegisterSingleton<INotifications>(new Notifications());
            Xamarin.Essentials.Launcher.UriOpened -= OnUriOpened;
            Xamarin.Essentials.Launcher.UriOpened += OnUriOpened;
            Xamarin.Essentials.Share.Requested -= OnShareRequested;
            Xamarin.Essentials.Share.Requested += OnShareRequested;
        }

        static void OnUriOpened(object sender, Uri uri) => Record("open " + uri);

        static void OnShareRequested(object sender, Xamarin.Essentials.ShareFileRequest request) => Record($"share {request.File?.FullPath} ({request.Title})");
    }

    public sealed class FileStorage : IFileStorage
    {
        readonly string _folder;

        public FileStorage(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        public bool CheckIfFileExists(string fileName) => File.Exists(GetFullPath(fileName));

        public string GetFullPath(string fileName) => Path.Combine(_folder, fileName);

        public async Task<string> SaveFile(byte[] fileData, string fileName)
        {
            string path = GetFullPath(fileName);
            await File.WriteAllBytesAsync(path, fileData).ConfigureAwait(false);
            return path;
        }

        /// <summary>Lower-case hex of the file's hash; empty when the file is missing.</summary>
        public string GetFileChecksum(string fileName, HashAlgorithm algorithm)
        {
            string path = GetFullPath(fileName);
            if (!File.Exists(path))
                return string.Empty;
            using (var stream = File.OpenRead(path))
                return Convert.ToHexStringLower(algorithm.ComputeHash(stream));
        }

        public string[] GetFiles() => Directory.GetFiles(_folder);

        public Dictionary<string, long> GetFilesInfo() => new DirectoryInfo(_folder).GetFiles().ToDictionary(f => f.Name, f => f.Length);

        public bool DeleteOldFiles(int deleteOlderThanDays)
        {
            try
            {
                DateTime limit = DateTime.Now.AddDays(-deleteOlderThanDays);
                foreach (var file in new DirectoryInfo(_folder).GetFiles().Where(f => f.LastWriteTime <= limit))
                    file.Delete();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        // Bundled files (the phone's assets) come from the app's output folder.
        static string AssetPath(string filename) => Path.Combine(AppContext.BaseDirectory, filename);

        public Task<byte[]> ReadAsBytesAsync(string filename) => File.ReadAllBytesAsync(AssetPath(filename));

        public byte[] ReadAsBytes(string filename) => File.ReadAllBytes(AssetPath(filename));

        public Task<string> ReadAsStringAsync(string filename) => File.ReadAllTextAsync(AssetPath(filename));

        public string ReadAsString(string filename) => File.ReadAllText(AssetPath(filename));
    }

    public sealed class Locale : ILocale
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }

    public sealed class DeviceSettings : IDeviceSettings
    {
        public bool Frameless() => false;

        /// <summary>A normal-sized phone (categories 0 small .. 2 large).</summary>
        public int SizeCategory() => 1;

        public void OpenSettings() => Services.Record("system settings opened");
    }

    public sealed class StatusBarStyleManager : IStatusBarStyleManager
    {
        public string Color { get; private set; }

        public void SetColoredStatusBar(string hexColor) => Color = hexColor;

        public void SetWhiteStatusBar() => Color = "#FFFFFF";
    }

    public sealed class BaseUrl : IBaseUrl
    {
        public string Get() => new Uri(AppContext.BaseDirectory).AbsoluteUri;
    }

    public sealed class SystemInformation : ISystemInformation
    {
        public SystemInformation(Assembly appAssembly)
        {
            Version version = appAssembly.GetName().Version ?? new Version(1, 0);
            VersionName = version.ToString(3);
            VersionCode = (version.Major * 10000 + version.Minor * 100 + version.Build).ToString(CultureInfo.InvariantCulture);
        }

        public string VersionName { get; }
        public string VersionCode { get; }
    }

    public sealed class BrightnessService : IBrightnessService
    {
        float _brightness = 0.5f;

        public void SetBrightness(float factor)
        {
            _brightness = factor;
            Services.Record("brightness " + factor.ToString(CultureInfo.InvariantCulture));
        }

        public float GetBrightness() => _brightness;
    }

    public sealed class DocumentViewer : IDocumentViewer
    {
        public void ShowDocumentFile(string filePath, string dialogTitle = "Datei öffnen mit") => Services.Record($"open document: {filePath} ({dialogTitle})");
    }

    public sealed class Message : IMessage
    {
        public void LongAlert(string message) => Services.Record("toast: " + message);

        public void ShortAlert(string message) => Services.Record("toast: " + message);
    }

    public sealed class Notifications : INotifications
    {
        /// <summary>Whether the phone's settings allow the app's notifications (a start option of the host).</summary>
        public static bool Allowed { get; set; } = true;

        public bool registeredForNotifications() => Allowed;
    }
}
