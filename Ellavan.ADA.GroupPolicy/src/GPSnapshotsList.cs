// Written from its caller (GPChangeBuilder.GetGPOs and CompareGPOs): the list of the policies backed
// up into a group policy snapshot (GrPolBkp\gplist), display name to the GUID its backup folder is
// named by. The file holds one policy a line: the GUID, a tab, the display name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Ellavan.ADA.GroupPolicy
{
    public class GPSnapshotsList
    {
        private const char Separator = '\t';

        private readonly string path;

        public Dictionary<string, string> dic = new Dictionary<string, string>();

        public GPSnapshotsList(string path)
        {
            this.path = path;
        }

        /// <summary>Reads the list; lines without a tab are skipped, and a name listed twice keeps its last GUID.</summary>
        public void Load()
        {
            dic = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                int separator = line.IndexOf(Separator);
                if (separator <= 0)
                    continue;
                dic[line.Substring(separator + 1)] = line.Substring(0, separator);
            }
        }

        public void Save()
        {
            File.WriteAllLines(path, dic.Select(pair => pair.Value + Separator + pair.Key), Encoding.UTF8);
        }

        /// <summary>The display names, in the order of the list.</summary>
        public IEnumerable<string> GetGPNames()
        {
            return dic.Keys.ToList();
        }
    }
}
