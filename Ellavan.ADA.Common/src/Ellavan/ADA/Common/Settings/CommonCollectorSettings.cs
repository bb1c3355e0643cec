/*
 * Serializable collector options, versioned through VersionSettings, whose defaults come from
 * field initializers: validation on, a 6000-second Kerberos service ticket binding time,
 * continuous event analysis on and a 5000 ms analysis delay. EventsAnalyzeContinuous is a public
 * field rather than a property.
 */
using System;

namespace Ellavan.ADA.Common.Settings
{
    [Serializable]
    public class CommonCollectorSettings : VersionSettings
    {
        private bool disableValidation;

        private int kerberosServiceTicketBindingTimeInSeconds = 6000;

        public bool EventsAnalyzeContinuous = true;

        private int analyzeDelayMs = 5000;

        public CommonCollectorSettings()
        {
        }

        public bool DisableValidation
        {
            get => disableValidation;
            set => disableValidation = value;
        }

        public int KerberosServiceTicketBindingTimeInSeconds
        {
            get => kerberosServiceTicketBindingTimeInSeconds;
            set => kerberosServiceTicketBindingTimeInSeconds = value;
        }

        public int AnalyzeDelayMs
        {
            get => analyzeDelayMs;
            set => analyzeDelayMs = value;
        }
    }
}
