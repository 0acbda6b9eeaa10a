// Stand-in for ZXing.Net.Mobile.Forms (not served here): the QR scanner view. There is no camera;
// the phone host calls ZXingScannerView.Scan(text) when its camera "reads" a code.
namespace ZXing.Net.Mobile.Forms
{
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;

    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        private static readonly List<WeakReference<ZXingScannerView>> views = new List<WeakReference<ZXingScannerView>>();

        public ZXingScannerView()
        {
            lock (views)
            {
                views.RemoveAll(w => !w.TryGetTarget(out _));
                views.Add(new WeakReference<ZXingScannerView>(this));
            }
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; }

        /// <summary>
        /// The camera reads <paramref name="text"/> as a QR code: every scanner that is on screen
        /// (its parents reach the application), scanning and analyzing gets the result, on a
        /// background thread as from a camera. Returns how many scanners got it.
        /// </summary>
        public static int Scan(string text)
        {
            var active = new List<ZXingScannerView>();
            lock (views)
            {
                foreach (var reference in views)
                {
                    if (reference.TryGetTarget(out var view) && view.IsScanning && view.IsAnalyzing && view.IsOnScreen())
                    {
                        active.Add(view);
                    }
                }
            }

            foreach (var view in active)
            {
                var result = new Result(text, null, null, BarcodeFormat.QR_CODE);
                System.Threading.Tasks.Task.Run(() => view.OnScanResult?.Invoke(result)).Wait();
            }

            return active.Count;
        }

        private bool IsOnScreen()
        {
            Element element = this;
            while (element.Parent != null)
            {
                element = element.Parent;
            }

            return element is Application;
        }
    }
}
