using System;

namespace AppTrainer.Helpers
{
    public static class KeyHelper
    {
        /// <summary>
        /// A fresh random cache key (not for security use).
        /// </summary>
        public static string InsecureRandom()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
