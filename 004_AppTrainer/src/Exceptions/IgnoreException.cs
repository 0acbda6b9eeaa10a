using System;

namespace AppTrainer.Exceptions
{
    /// <summary>
    /// The <see cref="IgnoreException"/> will be thrown, when a fault may be ignored.
    /// </summary>
    public class IgnoreException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="IgnoreException"/>
        /// </summary>
        /// <param name="message"></param>
        public IgnoreException(string message) : base(message)
        {
        }
    }
}
