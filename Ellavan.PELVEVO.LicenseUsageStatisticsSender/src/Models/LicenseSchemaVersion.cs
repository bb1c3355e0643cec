/*
 * Exposes one shared Version value, 4.0, for the license schema.
 */
using System;

#nullable enable

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models
{
    static class LicenseSchemaVersion
    {
        public static readonly Version SchemaVersion = new Version( 4, 0 );
    }
}
