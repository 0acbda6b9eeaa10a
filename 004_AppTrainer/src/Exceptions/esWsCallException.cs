using System;

namespace AppTrainer.Exceptions
{
    /// <summary>
    /// The <see cref="esWsCallException"/> will be thrown, if a web service call fails.
    /// </summary>
    public class esWsCallException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="esWsCallException"/>
        /// </summary>
        /// <param name="message"></param>
        public esWsCallException(string message) : base(message)
        { }

        /// <summary>
        /// Use this overload when wrapping a caught failure, so the original exception and its
        /// stack trace stay attached.
        /// </summary>
        public esWsCallException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
