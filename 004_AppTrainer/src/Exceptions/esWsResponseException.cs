using System;

namespace AppTrainer.Exceptions
{
    /// <summary>
    /// The <see cref="esWsResponseException"/> will be thrown, when there is a fault in the
    /// response of a web service.
    /// </summary>
    public class esWsResponseException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="esWsResponseException"/>
        /// </summary>
        /// <param name="message"></param>
        public esWsResponseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Wrapping the underlying failure as InnerException keeps its stack trace alongside the
        /// message about the faulty response.
        /// </summary>
        public esWsResponseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
