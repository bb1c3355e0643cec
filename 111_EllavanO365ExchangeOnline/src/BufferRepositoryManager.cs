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
