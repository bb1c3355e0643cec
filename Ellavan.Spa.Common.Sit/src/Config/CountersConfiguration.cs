/*
 * Holds two counter settings, an on/off flag and a send period, which are set once in the
 * constructor and then exposed through read-only properties.
 */
using System;

// using Ellavan.Spa.Common.Utils; (Ellavan.Spa.Common.Utils is a class; Throw stands in 055, see GlobalUsings.cs)

namespace Ellavan.Spa.Common.Sit.Config
{
    internal class CountersConfiguration
    {
        private readonly bool _countersEnabled;
        private readonly TimeSpan _sendPeriod;

        public CountersConfiguration(bool enabled, TimeSpan sendPeriod)
        {
            // Each argument is passed to Throw.IfNullElseReturn with a readable label, and the
            // field stores whatever that call returns.
            _countersEnabled = Throw.IfNullElseReturn(enabled, "Enabled");
            _sendPeriod = Throw.IfNullElseReturn(sendPeriod, "Send Period");
        }
        public bool Enabled => _countersEnabled;
        public TimeSpan SendPeriod => _sendPeriod;
    }
}
