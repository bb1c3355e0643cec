/*
 * Starts background tasks and stops them within a timeout.
 */
using System;

namespace Ellavan.Spa.Common.Core.Tasks
{
	public interface IBackgroundTaskManager
	{
		void Start();
        void Stop(TimeSpan timeout);
    }
}
