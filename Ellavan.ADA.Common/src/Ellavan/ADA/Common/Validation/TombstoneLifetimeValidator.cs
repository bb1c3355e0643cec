/*
 * Makes sure a domain's tombstone lifetime is at least the number of days the long-term archiving
 * settings need, raising it through DomainTombstoneService when the current value is lower or
 * reads as -1. Every exception is caught and written as a Trace error, so Validate returns
 * normally whether or not the update worked.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Workflow.Interfaces;
using AccountInfo = Ellavan.AuditCoreHelpers.ConfigurationDataModel.AccountInfo;

namespace Ellavan.ADA.Common.Validation
{
    public class TombstoneLifetimeValidator : IValidator
    {
        private readonly AccountInfo accountInfo;
        private readonly string domainName;
        /// <summary>
        /// Counted as 31 days per unit when the required days are computed; the threshold is
        /// compared directly as days.
        /// </summary>
        private readonly int LongTermArchivingPeriod;
        private readonly int LongTermArchivingPeriodThreshold;
        public TombstoneLifetimeValidator(AccountInfo accountInfo, string domainName, int LongTermArchivingPeriod, int LongTermArchivingPeriodThreshold)
        {
            this.accountInfo = accountInfo;
            this.domainName = domainName;
            this.LongTermArchivingPeriod = LongTermArchivingPeriod;
            this.LongTermArchivingPeriodThreshold = LongTermArchivingPeriodThreshold;
        }

        public void Validate()
        {
            int requiredTombstoneLifetimeValue = 0;
            int tombstoneLifetimeValue = 0;
            try
            {
                // Required days are the period times 31, capped at the threshold: period 3 gives
                // 93, so a threshold of 60 yields 60 and a threshold of 180 yields 93.
                int LongTermArchivingPeriodValueInDays = (LongTermArchivingPeriod * 31 > LongTermArchivingPeriodThreshold)
                                                       ? LongTermArchivingPeriodThreshold 
                                                       : LongTermArchivingPeriod * 31;

                requiredTombstoneLifetimeValue = LongTermArchivingPeriodValueInDays;

                tombstoneLifetimeValue = DomainTombstoneService.GetDomainTombstoneLifetimeValue(domainName, accountInfo);

                Trace.TraceInformation("Current tombstone lifetime for the domain: {0}.", tombstoneLifetimeValue);

                Trace.TraceInformation("Tombstone lifetime validation for domain \"{0}\"{1}",
                    requiredTombstoneLifetimeValue, LongTermArchivingPeriod, LongTermArchivingPeriodThreshold);

                // -1 is handled like a value below the requirement; a value equal to or above it
                // is left unchanged.
                if (tombstoneLifetimeValue == -1 || tombstoneLifetimeValue < requiredTombstoneLifetimeValue)
                {
                    Trace.TraceInformation(
                        String.Format("Update tombstoneLifetime value to {0}",
                        requiredTombstoneLifetimeValue));

                    // An update failure is traced here with the domain and current value and then
                    // swallowed, not passed on to the outer catch.
                    try
                    {
                        DomainTombstoneService.SetDomainTombstoneLifetimeValue(domainName, accountInfo, requiredTombstoneLifetimeValue);
                    }
                    catch (Exception ex)
                    {
                        string message = String.Format(LocalizedStrings.GetDefaultMessage(),
                            domainName,
                            tombstoneLifetimeValue) + Settings.Default.TombtoneFixSuggestion + ex.Message
                            + Settings.Default.RestartAgentOrFixTittle;

                        Trace.TraceError(Settings.Default.TraceErrorMessagePrefix + message);
                    }
                }
                else
                {
                    Trace.TraceInformation("Validation involved: tombstone lifetime value is valid.");
                }
            }
            catch (Exception ex)
            {
                // Reached by failures in reading the current value or in the tracing around it.
                Trace.TraceError(Settings.Default.TraceErrorMessagePrefix + ex.ToString());
            }
        }
    }
}
