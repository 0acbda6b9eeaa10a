using System;

namespace AppTrainer.Exceptions
{
    /// <summary>
    /// The <see cref="esConfigException"/> will be thrown, if there is a fault in configuration
    /// File
    /// </summary>
    public class esConfigException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="esConfigException"/>
        /// </summary>
        /// <param name="message"></param>
        public esConfigException(string message) : base(message)
        {
        }
    }
}
