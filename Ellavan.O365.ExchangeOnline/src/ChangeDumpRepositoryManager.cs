using System.Collections.Generic;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.O365.ExchangeAuditDataModel;

namespace Ellavan.O365.ExchangeOnline
{
    public class ChangeDumpRepositoryManager : DateTimeFileRepositoryManager
    {
        /// <summary>Lost from the tree; its callers pass the data folder alone: the change dumps are its "dmp" files.</summary>
        public ChangeDumpRepositoryManager(string directory)
            : base(directory, "dmp")
        {
        }

        public override IList<string> GetFiles()
        {
            // A missing directory gives an empty list; otherwise the base order is kept.
            if (!System.IO.Directory.Exists(Directory))
            {
                IList<string> list = new List<string>();
                return list;
            }

            return base.GetFiles();
        }
    }
}
