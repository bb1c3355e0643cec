using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;

namespace Ellavan.Common.Sit.Configuration
{
    /// <summary>
    /// Service configuration that also carries error handling settings; that part always has to be
    /// present.
    /// </summary>
    public class ServiceConfigurationExtended: ServiceConfiguration
    {
        #region Constructor

        public ServiceConfigurationExtended(bool enabled,
            ThreadPolicy threadPolicy,
            ScheduleOptions scheduleOptions,
            RetryOptions onAbortRetryOptions,
            RetryOptions onFailedRetryOptions,
            ErrorHandlingConfiguration errorHandlingConfiguration) : base(enabled, threadPolicy, scheduleOptions, onAbortRetryOptions, onFailedRetryOptions)
        {
            // Null is rejected here, so Equals and GetHashCode never meet a null
            // ErrorHandlingConfiguration on a constructed instance.
            ErrorHandlingConfiguration = errorHandlingConfiguration ?? throw new ArgumentNullException(global::v.cv(632062481));
        }

        /// <summary>
        /// The service settings that a converter has read, with their error handling settings.
        /// </summary>
        public ServiceConfigurationExtended(ServiceConfiguration serviceConfiguration, ErrorHandlingConfiguration errorHandlingConfiguration)
            : this(serviceConfiguration.Enabled, serviceConfiguration.ThreadPolicy, serviceConfiguration.ScheduleOptions,
                   serviceConfiguration.OnAbortRetryOptions, serviceConfiguration.OnFailedRetryOptions, errorHandlingConfiguration)
        {
        }
        #endregion

        #region Properties

        public ErrorHandlingConfiguration ErrorHandlingConfiguration { get; }
        #endregion
        #region Equals()

        public override bool Equals(object obj)
        {
            // Requires the other object to be this type as well, so a plain ServiceConfiguration
            // never equals an extended one from this side.
            return obj is ServiceConfigurationExtended other && base.Equals(obj) && EqualityComparer<ErrorHandlingConfiguration>.Default.Equals(ErrorHandlingConfiguration, other.ErrorHandlingConfiguration);
        }

        public override int GetHashCode()
        {
            // Combines the base hash with the error-handling hash; keep it in step with Equals so
            // equal objects hash alike.
            return ((-2115339232 + base.GetHashCode()) * -1521134295) + EqualityComparer<ErrorHandlingConfiguration>.Default.GetHashCode(ErrorHandlingConfiguration);
        }
        #endregion
    }
}
