using System;
using System.Collections.Generic;
using System.Globalization;
using Syncfusion.DataSource.Extensions;

namespace AppTrainer.Helpers
{
    /// <summary>
    /// Orders list groups whose keys are month names with year ("MMMM yyyy" in the current culture).
    /// </summary>
    public abstract class MonthGroupComparer : IComparer<GroupResult>
    {
        private readonly bool _descending;

        protected MonthGroupComparer(bool descending)
        {
            _descending = descending;
        }

        public int Compare(GroupResult x, GroupResult y)
        {
            var keyX = x?.Key?.ToString();
            var keyY = y?.Key?.ToString();
            int result;
            if (DateTime.TryParseExact(keyX, "MMMM yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out var dateX) &&
                DateTime.TryParseExact(keyY, "MMMM yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out var dateY))
            {
                result = dateX.CompareTo(dateY);
            }
            else
            {
                result = string.Compare(keyX, keyY, StringComparison.CurrentCulture);
            }

            return _descending ? -result : result;
        }
    }

    /// <summary>
    /// Unconfirmed events: newest month first, like the items inside the groups.
    /// </summary>
    public class CustomUnconfirmedEventComparer : MonthGroupComparer
    {
        public CustomUnconfirmedEventComparer() : base(true)
        {
        }
    }

    /// <summary>
    /// Instructor dates: earliest month first.
    /// </summary>
    public class CustomInstructorDateComparer : MonthGroupComparer
    {
        public CustomInstructorDateComparer() : base(false)
        {
        }
    }

    /// <summary>
    /// Orders groups by their key text (resource kind, content group).
    /// </summary>
    public class CustomResourceComparer : IComparer<GroupResult>
    {
        public int Compare(GroupResult x, GroupResult y)
        {
            return string.Compare(x?.Key?.ToString(), y?.Key?.ToString(), StringComparison.CurrentCulture);
        }
    }

    public class CustomContentComparer : CustomResourceComparer
    {
    }
}
