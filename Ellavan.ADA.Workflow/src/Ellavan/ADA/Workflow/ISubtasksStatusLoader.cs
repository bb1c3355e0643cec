/*
 * Declares a loader that returns item statuses keyed by string.
 */
using Ellavan.Common.ComponentStatus;
using System.Collections.Generic;

namespace Ellavan.ADA.Workflow
{
    public interface ISubtasksStatusLoader
    {
        Dictionary<string, ItemStatus> LoadStatuses();
    }
}
