/*
 * Collects the ids of the container task managers the stop task stopped. It always offers a
 * description, either listing those ids or saying none were found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Stats;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.Spa.Sit.Host.Stop
{
    internal class Report : TaskReport
    {
        #region Class variables
        /// <summary>
        /// The list is created in the constructor, so StoppedItems is never null.
        /// </summary>
        private readonly List<Guid> _stoppedContainers;
        #endregion

        #region Class properties
        /// <summary>
        /// This returns the list itself, not a copy, so the stop task fills it directly with
        /// AddRange.
        /// </summary>
        public List<Guid> StoppedItems { get { return _stoppedContainers; } }
        #endregion

        #region Constructors
        public Report()
        {
            _stoppedContainers = new List<Guid>();
        }
        #endregion

        #region Public methods
        public override bool IsDescriptionAvailable
        {
            get
            {
                return true;
            }
        }   

        public override string GetDescription()
        {
            // An empty list leads to the fixed "Not found." text instead of an empty listing.
            if (StoppedItems.Count > 0)
            {
                var descriptionBuilder = new StringBuilder("Stopped containers task managers:");
                // The lambda writes each container id as a string after four tabs.
                var description = descriptionBuilder.Append(':').AppendLine()
                    .AppendLines(StoppedItems, x => "\t\t\t\t" + x.ToString());

                return description.ToString();
            }
            else
            {
                return "Stopped containers task managers: Not found.";
            }
        }
        #endregion
    }
}
