using System.Collections.Generic;
using System.IO;

using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Returns an empty list when the dump directory does not exist, so callers need no existence
    /// check.
    /// </summary>
    public class ChangeDumpRepositoryManager : DateTimeFileRepositoryManager
    {
        /// <summary>Lost from the tree; its callers pass the data folder alone: the change dumps are its "dmp" files.</summary>
        public ChangeDumpRepositoryManager(string directory)
            : base(directory, "dmp")
        {
        }

        public override IList<string> GetFiles()
        {
            if (!System.IO.Directory.Exists(Directory))
            {
                IList<string> result = new List<string>();
                return result;
            }

            return base.GetFiles();
        }
    }
}
