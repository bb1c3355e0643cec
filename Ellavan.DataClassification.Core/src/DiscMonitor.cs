using System.IO;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Checks the free space of the drive that holds DirectoryName.
    /// </summary>
    internal class DiscMonitor : IDiscMonitor
    {
        private const long MinimumFreeSpaceBytes = 100L * 1024 * 1024;

        public string DirectoryName { get; set; }

        public bool HasEnoughSpace()
        {
            var root = Path.GetPathRoot(Path.GetFullPath(DirectoryName));
            return new DriveInfo(root).AvailableFreeSpace >= MinimumFreeSpaceBytes;
        }
    }
}
