/*
 * Numeric status codes for login and server failures, starting at 1000. Values 1003 to 1008 are
 * unused.
 */
namespace AppTrainer.Helpers
{
    public enum UserStatusCode
    {
        InvalidCredentials = 1000,
        InvalidVersion = 1001,
        MissingLicense = 1002,
        MisconfigurationServer = 1009,
        ErroneousServerResponse = 1010,
        ErroneousServerAddress = 1011,
        ServerTimeout = 1012,
    }
}
