/*
 * Runs a fixed list of change processors in order over the same change list, so each one sees the
 * edits made by those before it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.ChangeProcessors
{
    public class CompositeChangeProcessor : IChangesProcessor
    {
        List<IChangesProcessor> processors = new List<IChangesProcessor>();

        public CompositeChangeProcessor(IEnumerable<IChangesProcessor> processors)
        {
            // AddRange copies the processors, so later changes to the passed sequence do not
            // affect this list.
            this.processors.AddRange(processors);
        }

        public void ProcessChanges(IList<IChange> changes)
        {
            foreach (var p in processors)
            {
                // A failure is traced and swallowed so the remaining processors still run.
                try
                {
                    p.ProcessChanges(changes);
                }
                catch (Exception e)
                {
                    Trace.TraceError("Failed to process changes with composite change processor ({0})", e.ToString());
                }
            }
        }
    }
}
