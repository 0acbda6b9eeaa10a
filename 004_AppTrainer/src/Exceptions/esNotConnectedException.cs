using System;

namespace AppTrainer.Exceptions
{
    /// <summary>
    /// The <see cref="esNotConnectedException"/> will be thrown, if the CalneVia server is not 
    /// reachable and there is no method in a communication frame, defined.
    /// </summary>
    public class esNotConnectedException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="esNotConnectedException"/>
        /// </summary>
        public esNotConnectedException() : this(string.Empty)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="esNotConnectedException"/>
        /// </summary>
        /// <param name="message"></param>
        public esNotConnectedException(string message) : base(message)
        {
        }
    }
}
