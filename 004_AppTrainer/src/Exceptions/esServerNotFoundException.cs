using System;

namespace AppTrainer.Exceptions
{
    /// <summary>
    /// The <see cref="esServerNotFoundException"/> will be thrown, if the CalneVia server is not 
    /// found.
    /// </summary>
    public class esServerNotFoundException : Exception
    {
        public esServerNotFoundException(string message) : base(message)
        {
        }
        /// <summary>
        /// Keeps the original failure as InnerException, so the reason the server was not found is
        /// preserved.
        /// </summary>
        public esServerNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
