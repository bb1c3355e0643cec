/*
 * Task report that has no description: it reports the description as unavailable and returns an
 * empty string.
 */
using System;

using Ellavan.O365.Spa.Sit.Collect.Async;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.O365.Spa.Sit.Container.CollectAic
{
    internal class Report : TaskReport
    {
        public override bool IsDescriptionAvailable => false;

        public override string GetDescription() => String.Empty;
    }
}
