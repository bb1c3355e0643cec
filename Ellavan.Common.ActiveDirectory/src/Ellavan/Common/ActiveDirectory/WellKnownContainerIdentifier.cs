/*
 * Maps each WellKnownContainer value in its table to a fixed GUID, parsed once when the class is
 * first used.
 */
using System.Collections.Generic;
using System;

namespace Ellavan.Common.ActiveDirectory
{
    public static class WellKnownContainerIdentifier
    {
        /// <summary>
        /// The GUIDs are written as 32 hex digits without dashes, a form the Guid string
        /// constructor accepts.
        /// </summary>
        private static readonly Dictionary<WellKnownContainer, Guid> WellKnownContainers = new Dictionary<WellKnownContainer, Guid>
            {
                {WellKnownContainer.Users, new Guid("a9d1ca15768811d1aded00c04fd8d5cd")},
                {WellKnownContainer.Computers, new Guid("aa312825768811d1aded00c04fd8d5cd")},
                {WellKnownContainer.System, new Guid("ab8153b7768811d1aded00c04fd8d5cd")},
                {WellKnownContainer.DomainControllers, new Guid("a361b2ffffd211d1aa4b00c04fd7d83a")},
                {WellKnownContainer.Infrastructure, new Guid("2fbac1870ade11d297c400c04fd8d5cd")},
                {WellKnownContainer.DeletedObjects, new Guid("18e2ea80684f11d2b9aa00c04f79f805")},
                {WellKnownContainer.LostandFound, new Guid("ab1d30f3768811d1aded00c04fd8d5cd")}
            };

        public static Guid GetWellKnownIdentifier(WellKnownContainer container)
        {
            // A value with no entry, such as one cast from an undefined number, throws
            // KeyNotFoundException.
            Guid result = WellKnownContainers[container];

            return result;
        }
    }
}
