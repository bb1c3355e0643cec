using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Lists buffer files newest first; a missing directory yields an empty list instead of an
    /// error.
    /// </summary>
    public class BufferRepositoryManager : DateTimeFileRepositoryManager
    {
        /// <summary>Lost from the tree; its callers pass the folder and the kind of buffer, which names the files' extension.</summary>
        public BufferRepositoryManager(string directory, string extension)
            : base(directory, extension)
        {
        }

        public override IList<string> GetFiles()
        {
            var files = System.IO.Directory.Exists(Directory)
                ? base.GetFiles().ToList()
                : new List<string>();

            // The comparer takes f2 before f1, which sorts in descending date order.
            files.Sort((f1, f2) => GetFileDateTime(f2).CompareTo(GetFileDateTime(f1)));

            return files;
        }
    }
}
