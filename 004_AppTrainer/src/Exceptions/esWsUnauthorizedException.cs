using System;

namespace AppTrainer.Exceptions
{
    /// <summary>
    /// The <see cref="esWsUnauthorizedException"/> will be thrown, when a web service call is not authorized.
    /// </summary>
    public class esWsUnauthorizedException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="esWsUnauthorizedException"/>
        /// </summary>
        /// <param name="message"></param>
        public esWsUnauthorizedException(string message) : base(message)
        {
        }
    }
}
