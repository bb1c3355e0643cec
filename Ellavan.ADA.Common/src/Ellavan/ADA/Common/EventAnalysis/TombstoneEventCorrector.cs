/*
 * Joins an entry with the reanimate-tombstone entry just before it. Only the last such entry and a
 * flag are kept, so only the very next ordinary entry is joined; later ones pass through unchanged
 * until another tombstone entry arrives.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public class TombstoneEventCorrector
    {
        bool lookUpTombstone;
        ELEntry lastTombstone;
        List<ELEntry> m_entryList = new List<ELEntry>();

        public TombstoneEventCorrector()
        {

        }

        //tries to concate entry with last tombstone, if it was the one deleted
        public ELEntry ProcessEvent(ELEntry currentEntry)
        {
            if (currentEntry.m_is_reanimate_tombstone)
            {
                lookUpTombstone = true;
                lastTombstone = currentEntry;
            }
            else if (lookUpTombstone)
            {
                lookUpTombstone = false;
                currentEntry.TryConcateWithTombstoneEntry(lastTombstone);
            }
            return currentEntry;
        }
    }
}
