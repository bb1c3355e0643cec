/*
 * Holds one table of a parsed policy report: a path, its header row and its setting rows, plus
 * flags used while two reports are compared. The lookups scan the rows in list order and return
 * the first or best hit, or null. The two similarity searches skip rows already flagged as
 * visited, but none of the methods here set that flag. Clone copies the lists but shares the row
 * objects.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.ADA.GroupPolicy.ObjectParsing
{
    [DataContract]
    public class GPOContainer : System.ICloneable
    {
        [DataMember] public string Path;
        [DataMember] public List<string> Headers;
        [DataMember] public List<GPOSetting> Settings;
        public bool bNoMoreHeaders;
        public bool VisitedOnCompare = false;
        
        public GPOContainer()
        {
            Headers = new List<string>();
            bNoMoreHeaders = false;
            Settings = new List<GPOSetting>();
        }
        /// <summary>
        /// Matches a row whose columns 0 and 3 both equal those of the given row, ignoring case; a
        /// row with four or fewer columns on either side never matches.
        /// </summary>
        public GPOSetting GetSimilarGPOLink(GPOSetting gstg)
        {
            foreach (GPOSetting gs in Settings)
            {
                if (gs.VisitedOnCompare)
                {
                    continue;
                }

                if (gs.Columns.Count > 3 && gstg.Columns.Count > 3 &&
                    string.Equals(gs.Columns[0], gstg.Columns[0], System.StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(gs.Columns[3], gstg.Columns[3], System.StringComparison.OrdinalIgnoreCase))
                {
                    return gs;
                }
            }
            return null;
        }
        // Looks for most closest setting in GPO not visited one (counting number of matched columns)
        public GPOSetting GetSimilarSetting_NotVisited(GPOSetting gstg)
        {
            // Only rows whose first column equals the given one (case-sensitive) are scored, and
            // the score counts equal columns at the same positions, the first included. Example:
            // candidates scoring 2 and then 3 yield the second; on a tie the earlier row stays,
            // because only a strictly higher score replaces it.
            GPOSetting bestMatch1 = null;
            int matches, maxMatches = 0;

            foreach (GPOSetting gs in Settings)
            {
                if (gs.VisitedOnCompare || gs.Columns.Count <= 0 || gstg.Columns.Count <= 0 || string.Compare(gs.Columns[0], gstg.Columns[0]) != 0)
                {
                    continue;
                }

                matches = 0;
                for (int i = 0; i < gs.Columns.Count; i++)
                {
                    if (gstg.Columns.Count > i && string.Compare(gs.Columns[i], gstg.Columns[i]) == 0)
                    {
                        matches++;
                    }
                }
                if (matches > maxMatches)
                {
                    bestMatch1 = gs;
                    maxMatches = matches;
                }
            }
            if (bestMatch1 != null)
            {
                return bestMatch1;
            }

            return null;
        }

        public GPOSetting GetSettingByName(string name)
        {
            foreach (GPOSetting gs in Settings)
            {
                if (gs.Columns.Count <= 0)
                {
                    continue;
                }
                
                // Exact, case-sensitive match on the first column; the first such row wins.
                if (string.Compare(gs.Columns[0], name) == 0)
                {
                    return gs;
                }
            }
            return null;
        }
        
        public bool IsHeadersEqualTo(List<string> hdr)
        {
            
            // Headers must agree in count and in order, compared case-sensitively.
            if (this.Headers.Count != hdr.Count)
            {
                return false;
            }

            for (int i = 0; i < this.Headers.Count; ++i)
            {
                if (string.Compare(this.Headers[i], hdr[i]) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        public object Clone()
        {
            GPOContainer newcont = new GPOContainer();
            newcont.Headers.AddRange(this.Headers);
            newcont.Path = this.Path;
            // Settings are copied by reference, so clone and original share the same rows and
            // their VisitedOnCompare flags, while each holds its own lists.
            newcont.Settings.AddRange(this.Settings);
            newcont.bNoMoreHeaders = this.bNoMoreHeaders;
            newcont.VisitedOnCompare = this.VisitedOnCompare;
            return newcont;
        }
    }
}
