using System;

namespace AppTrainer.Exceptions
{
    /// <summary>
    /// The <see cref="esNotValidLoginDataException"/> will be thrown, if the login credentials are wrong
    /// </summary>
    public class esNotValidLoginDataException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="esNotValidLoginDataException"/>
        /// </summary>
        public esNotValidLoginDataException() : this(string.Empty)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="esNotValidLoginDataException"/>
        /// </summary>
        /// <param name="message"></param>
        public esNotValidLoginDataException(string message) : base(message)
        {
        }
    }
}
