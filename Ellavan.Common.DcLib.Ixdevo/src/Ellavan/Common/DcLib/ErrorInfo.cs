/*
 * Generic record of a failing target of any type, the last time consumption succeeded, and the
 * last exception. All three values are fixed at construction.
 */
using System;

namespace Ellavan.Common.DcLib
{
    public class ErrorInfo<TErrorTarget>
    {
        private readonly TErrorTarget target;
        private readonly DateTime lastSuccessfulConsumptionTime;
        private readonly Exception lastError;

        /// <summary>
        /// Both t and e are stored as given, so Target and LastError can be null if the caller
        /// passes null.
        /// </summary>
        public ErrorInfo(TErrorTarget t, DateTime lsct, Exception e)
        {
            target = t;
            lastSuccessfulConsumptionTime = lsct;
            lastError = e;
        }

        public TErrorTarget Target
        {
            get
            {
                ErrorInfo<TErrorTarget> h = this;
                return h.target;
            }
        }

        public System.DateTime LastSuccessfulConsumptionTime
        {
            get
            {
                ErrorInfo<TErrorTarget> h = this;
                return h.lastSuccessfulConsumptionTime;
            }
        }

        public Exception LastError
        {
            get
            {
                ErrorInfo<TErrorTarget> h = this;
                return h.lastError;
            }
        }
    }
}
