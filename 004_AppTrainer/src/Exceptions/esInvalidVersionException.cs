using System;

namespace AppTrainer.Exceptions
{
    /// <summary>
    /// The <see cref="esInvalidVersionException"/> will be thrown, if the product version is to less.
    /// </summary>
    public class esInvalidVersionException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="esInvalidVersionException"/>
        /// </summary>
        public esInvalidVersionException() : this(string.Empty)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="esInvalidVersionException"/>
        /// </summary>
        /// <param name="message"></param>
        public esInvalidVersionException(string message) : base(message)
        {
        }
    }
}
