/*
 * Supplies the user-facing messages of the core data controller. Each property picks German when
 * the current UI culture's two-letter language is de, and English for every other culture,
 * including the invariant culture.
 */
namespace AppTrainer.Core.DataControllerCore.Resources
{
    using System.Globalization;

    /// <summary>
    /// Messages of the core data controller, German or English by the UI culture.
    /// </summary>
    public static class TextResources
    {
        /// <summary>
        /// Evaluated on every access, not cached, so a change of CurrentUICulture takes effect with
        /// the next message read.
        /// </summary>
        private static bool German => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";

        public static string PrüfungNichtMöglichInternetVerbindungPrüfen => German
            ? "Prüfung nicht möglich. Bitte prüfen Sie Ihre Internetverbindung."
            : "Check not possible. Please check your internet connection.";

        /// <summary>
        /// {0} is a format placeholder for the user name, meant for string.Format; none of the
        /// other messages has a placeholder.
        /// </summary>
        public static string MeldungEsUserAusCache => German
            ? "Der Benutzer {0} konnte nicht aus dem Zwischenspeicher gelesen werden."
            : "The user {0} could not be read from the cache.";

        public static string MeldungGetAuthUserAsyncEsConfigException => German
            ? "Es ist keine Serveradresse hinterlegt."
            : "No server address is configured.";

        public static string MeldungGetAuthUserAsyncEsUnauthorizedAccessException => German
            ? "Es ist kein Benutzer angemeldet."
            : "No user is signed in.";

        public static string MeldungGetAuthUserAsyncGetRefreshToken => German
            ? "Die Anmeldung ist abgelaufen. Bitte melden Sie sich erneut an."
            : "The sign-in has expired. Please sign in again.";
    }
}
