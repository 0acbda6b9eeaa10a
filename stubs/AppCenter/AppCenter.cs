// Stand-in for Microsoft.AppCenter (AppCenter, Analytics, Crashes): records starts and tracked errors in memory, never throws.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static readonly List<string> Started = new List<string>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (Started)
            {
                foreach (var service in services ?? new Type[0])
                {
                    Started.Add(appSecret + "|" + service?.Name);
                }
            }
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static readonly List<KeyValuePair<Exception, IDictionary<string, string>>> TrackedErrors = new List<KeyValuePair<Exception, IDictionary<string, string>>>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (TrackedErrors)
            {
                // Only appends to TrackedErrors here and sends nothing, while App Center's
                // TrackError reports the handled error to its service.
                TrackedErrors.Add(new KeyValuePair<Exception, IDictionary<string, string>>(exception, properties));
            }
        }
    }
}
