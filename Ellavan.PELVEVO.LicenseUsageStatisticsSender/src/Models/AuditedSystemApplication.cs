/*
 * Mutable holder for one application identifier, which starts as an empty string rather than null.
 */
using System;

#nullable enable

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models
{
    sealed class AuditedSystemApplication
    {
        string identifier = String.Empty;

        public string Identifier
        {
            get => identifier;
            set => identifier = value;
        }
    }
}
