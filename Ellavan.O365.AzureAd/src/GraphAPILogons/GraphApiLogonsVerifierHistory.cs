/*
 * Holds the start and end of the last verifier collection; both stay DateTime.MinValue until set,
 * so a default created by LoadGeneric reports MinValue for both.
 */
using System;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    public class GraphApiLogonsVerifierHistory
    {
        private DateTime _lastStart = DateTime.MinValue;

        private DateTime _lastEnd = DateTime.MinValue;

        public GraphApiLogonsVerifierHistory()
        {
        }

        public DateTime LastCollectStart
        {
            get
            {
                return this._lastStart;
            }
            set
            {
                this._lastStart = value;
            }
        }

        public DateTime LastCollectEnd
        {
            get
            {
                return this._lastEnd;
            }
            set
            {
                this._lastEnd = value;
            }
        }
    }
}
