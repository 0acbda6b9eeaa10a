/*
 * Small string formatting helpers: truncation with a suffix, human-readable byte sizes, and plain
 * text turned into HTML with clickable https links.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.AppCenter.Crashes;

namespace AppTrainer.Helpers
{
    public static class StringHelper
    {
        public static string ShortenString(string original, int length, string extra = "...")
        {
            if (string.IsNullOrEmpty(original))
                return string.Empty;

            int strlength = original.Length;
            string s = original;

            if (strlength > length)
            {
                // Keeps length - extra.Length + 1 characters, then a space and the suffix; for
                // "abcdefghij" with length 6 and "..." this gives "abcd ...".
                s = original.Substring(0, length - extra.Length + 1) + " " + extra;
            }

            return s;
        }

        public static string BytesToString(long byteCount)
        {
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB
            if (byteCount == 0)
                return "0 " + suf[0];
            long bytes = Math.Abs(byteCount);
            // Uses decimal 1000-based units: 1500 gives place 1 and "1.5 KB". The sign is
            // reapplied after rounding, so -2000000 becomes "-2 MB".
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1000)));
            double num = Math.Round(bytes / Math.Pow(1000, place), 1);
            return (Math.Sign(byteCount) * num).ToString() + " " + suf[place];
        }

        public static string ConvertTextToHtml(string text)
        {
            // Line breaks become <br /> first; only https links are then wrapped in anchors. If
            // the regex throws, the error is reported to App Center and the text with converted
            // line breaks is returned.
            string result = text.Replace(Environment.NewLine, "<br />");

            try
            {
                result = Regex.Replace(result,
                    "(https):\\/\\/([\\w\\-_]+(?:(?:\\.[\\w\\-_]+)+))([\\w\\-\\.,@?^=%&amp;:/~\\+#]*[\\w\\-\\@?^=%&amp;/~\\+#])?", 
                    "<a href=\"$1://$2$3\">$1://$2$3</a>", 
                    RegexOptions.IgnoreCase);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return result;
        }
    }
}
