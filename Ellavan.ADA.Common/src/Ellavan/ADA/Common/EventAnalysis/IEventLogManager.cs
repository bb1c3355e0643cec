/*
 * Exposes a source of ELEntry entries as an enumerable sequence.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.EventAnalysis
{
    public interface IEventLogManager
    {
        IEnumerable<ELEntry> GetEntries();
    }
}
