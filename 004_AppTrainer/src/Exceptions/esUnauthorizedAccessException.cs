using System;

namespace AppTrainer.Exceptions
{

    /// <summary>
    /// The <see cref="esUnauthorizedAccessException"/> will be thrown, when an access is not authorized.
    /// </summary>
    public class esUnauthorizedAccessException : UnauthorizedAccessException
    {
        /// <summary>
        /// Creates a new instance of the <see cref="esUnauthorizedAccessException"/>
        /// </summary>
        /// <param name="message"></param>
        public esUnauthorizedAccessException(string message) : base(message)
        {
        }
    }
}
