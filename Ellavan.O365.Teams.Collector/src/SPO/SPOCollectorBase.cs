/*
 * Holds the state shared by SPO collectors and finishes a run by handling stored SPO events.
 * Subclasses set completionCode and ignoreOldEvents during collection, and Finish reads them, so
 * Finish must run after collection. OnCleanUp deletes the matching files in a collector folder and
 * every file in the events folder.
 */
using System;
using System.IO;

using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.Collector.SPO
{
	public class SPOCollectorBase : CollectorBase
	{
        protected bool ignoreOldEvents;
        protected CompletionCode completionCode;

        public SPOCollectorBase(SingleItemCollectorContext context, string workingFolder, bool isSit)
            : base(context, workingFolder, isSit)
        {
        }

        public virtual CompletionCode Finish(bool closeSession)
		{
            // When ignoreOldEvents is set, the context creation time is handed to the handler;
            // otherwise null is passed.
            DateTime? creationTime = ignoreOldEvents ? context.CreationTime : new DateTime?();
            SPOEventHandler eventHandler = new SPOEventHandler(context.HealthLog, Path.Combine(workingFolder, Constants.SPOEventsFolder), creationTime);
            // The handler's result and the stored code are combined with bitwise OR, so a flag set
            // by either side survives.
            return eventHandler.HandleEvents() | completionCode;
		}

		public void Validate()
		{
		}

        protected void OnCleanUp(string collectorFolder, string filePattern)
		{
            if (Directory.Exists(collectorFolder))
            {
                foreach (string file in Directory.GetFiles(collectorFolder, filePattern))
                {
                    FileUtil.SafeDeleteFile(file);
                }
            }

            string eventFolder = Path.Combine(workingFolder, Constants.SPOEventsFolder);
            if (Directory.Exists(eventFolder))
            {
                // No pattern is given here, so every file in the events folder is deleted
                // regardless of the collector's file pattern.
                foreach (string file in Directory.GetFiles(eventFolder))
                {
                    FileUtil.SafeDeleteFile(file);
                }
            }
        }
	}
}
