/*
 * Runs a fixed list of change processors as one, in the order given to the constructor. Each
 * receives the same list instance, so later processors see any changes earlier ones made to it.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangesProcessors;

internal sealed class ChangeProcessorChain : INativeChangeProcessor
{
    private readonly List<INativeChangeProcessor> m_ChangeProcessors = new List<INativeChangeProcessor>();


    public ChangeProcessorChain(IEnumerable<INativeChangeProcessor> processors)
    {
        this.m_ChangeProcessors.AddRange(processors);
    }
    public void ProcessChanges(IList<ADChangeElem> changes)
    {
        foreach (INativeChangeProcessor processor in this.m_ChangeProcessors)
        {
            processor.ProcessChanges(changes);
        }
    }
}
