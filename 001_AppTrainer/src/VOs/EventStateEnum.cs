/*
 * Event states, each with a lowercase Description text. Numeric values run from 0 to 8 but are
 * declared out of order. Confirmable shares value 0 with Unconfirmed, so looking up a name from
 * the value 0 can give either one.
 */
using System.ComponentModel;

namespace AppTrainer.VOs
{
    public enum EventStateEnum
    {
        [Description("unconfirmed")]
        Unconfirmed = 0,
        [Description("confirmed")]
        Confirmed = 1,
        [Description("canceled")]
        Canceled = 3,
        [Description("suspended")]
        Suspended = 4,
        [Description("questionable")]
        Questionable = 5,
        /// <summary>
        /// Scheduled is 2 even though it is declared after 5, so code that compares numeric values
        /// must not rely on declaration order.
        /// </summary>
        [Description("scheduled")]
        Scheduled = 2,
        [Description("undefined")]
        Undefined = 6,
        /// <summary>
        /// Second name for Unconfirmed: an unconfirmed event can be confirmed.
        /// </summary>
        [Description("unconfirmed")]
        Confirmable = Unconfirmed,
        [Description("in progress")]
        InProgress = 7,
        [Description("regular")]
        Regular = 8,
    }
}
