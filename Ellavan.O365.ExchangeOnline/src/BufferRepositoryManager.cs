using Ellavan.ADA.ExchangeServer.DataModel;
using Ellavan.Auditing.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.O365.ExchangeOnline
{
    public class BufferRepositoryManager : DateTimeFileRepositoryManager
    {
        /// <summary>Lost from the tree: the kind of the real-time collection's main buffer, which names its files' extension.</summary>
        public const string MainDumpIdPrefix = "RealTime";

        /// <summary>Lost from the tree; its callers pass the folder and the kind of buffer, which names the files' extension.</summary>
        public BufferRepositoryManager(string directory, string extension)
            : base(directory, extension)
        {
        }

        public override IList<string> GetFiles()
        {
            // A missing directory yields an empty list instead of a call to the base class.
            if (!System.IO.Directory.Exists(Directory))
                return new List<string>();

            var res = base.GetFiles().ToList();
            res.Sort((f, s) =>
            {
                var fd = GetFileDateTime(f);
                var sd = GetFileDateTime(s);
                // Arguments are reversed in the comparison, so files sort newest first by file
                // date.
                return sd.CompareTo(fd);
            });

            return res;
        }
    }
}
