// Stand-in for Xamarin.Essentials Launcher and Share: the phone host has no other apps, so opened
// URIs and share requests are recorded (and UriOpened / Requested raised) for the host to print.
namespace Xamarin.Essentials
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public static class Launcher
    {
        private static readonly List<Uri> opened = new List<Uri>();

        public static event EventHandler<Uri> UriOpened;

        /// <summary>Every URI the app opened, oldest first.</summary>
        public static IReadOnlyList<Uri> Opened
        {
            get
            {
                lock (opened)
                {
                    return opened.ToArray();
                }
            }
        }

        public static Task OpenAsync(Uri uri)
        {
            lock (opened)
            {
                opened.Add(uri);
            }

            UriOpened?.Invoke(null, uri);
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public static class Share
    {
        private static readonly List<ShareFileRequest> requests = new List<ShareFileRequest>();

        public static event EventHandler<ShareFileRequest> Requested;

        /// <summary>Every file share the app asked for, oldest first.</summary>
        public static IReadOnlyList<ShareFileRequest> Requests
        {
            get
            {
                lock (requests)
                {
                    return requests.ToArray();
                }
            }
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            lock (requests)
            {
                requests.Add(request);
            }

            Requested?.Invoke(null, request);
            return Task.CompletedTask;
        }
    }
}
