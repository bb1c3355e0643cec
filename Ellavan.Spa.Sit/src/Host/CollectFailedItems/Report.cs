/*
 * The outcome report for one collection run, naming the container it covered.
 */
using System;

using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.Spa.Sit.Host.CollectFailedItems
{
    internal class Report : NoDescriptionTaskReport
    {
        public Guid Container { get; set; }
    }
}
