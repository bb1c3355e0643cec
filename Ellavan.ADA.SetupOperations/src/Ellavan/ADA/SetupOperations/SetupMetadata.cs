/*
 * Holds shared setup values: three task-name strings, each a random GUID created once when the
 * class initializes, and one fixed GUID exposed read-only.
 */
using System;

namespace Ellavan.ADA.SetupOperations
{
    public class SetupMetadata
    {
        public static string AtlasAdaTaskPrefix = Guid.NewGuid().ToString();
        public static string NombaTaskName = Guid.NewGuid().ToString();
        public static string AtlasPelvevoTaskName = Guid.NewGuid().ToString();
        private static readonly Guid objectClassGuid = new Guid("1640ae56-4c35-47e9-b4c0-90018c6bb8cc");
        public static Guid ActiveDirectoryGuid => objectClassGuid;
    }
}
