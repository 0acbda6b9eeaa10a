/*
 * EsTracker captures an identifier and the current time when it is constructed and implements
 * IDisposable; EsReportType lists three report severities.
 */
using System;
using System.Collections.Generic;

namespace AppTrainer.Tools
{


    public class EsTracker : IDisposable
    {
        private readonly DateTime _dtStart = DateTime.Now;
        private readonly string _identifier = "";

        internal EsTracker(string identifier, IDictionary<string, string>
            dict = null)
        {
            _identifier = identifier;
            // Sets the start time again after the field initializer, so it reflects when this
            // constructor ran.
            _dtStart = DateTime.Now;
        }

        internal EsTracker(string identifier, string key, string value)
        {
        }

        public void Dispose()
        {
        }
    }


    public enum EsReportType
    {
        Warning,
        Error,
        Critical
    }
}
