using System;

namespace AppTrainer.Exceptions
{
    /// <summary>
    /// The <see cref="esMissingLicenseException"/> will be thrown, when the transaction requires an license and it is not set.
    /// </summary>
    public class esMissingLicenseException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="esMissingLicenseException"/>
        /// </summary>
        public esMissingLicenseException() : this(string.Empty)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="esMissingLicenseException"/>
        /// </summary>
        /// <param name="message"></param>
        public esMissingLicenseException(string message) : base(message)
        {
        }
    }
}
