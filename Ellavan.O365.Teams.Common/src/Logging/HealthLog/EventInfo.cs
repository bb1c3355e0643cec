/*
 * Describes one health-log event: its id, level, category, whether the writer should add the
 * monitoring plan and item names, and its ordered message parameters. The writer reads these
 * settings and also edits the object in place, adding name parameters and changing Id, before the
 * event is written.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Common.Logging.HealthLog
{
    public class EventInfo
    {
        private int id;
        private EventLevel level;
        private EventCategory category;
        private bool requireMonitoringPlanName;
        private bool requireItemName;

        private List<string> parameters;

        /// <summary>
        /// The params array is copied into a new list, so later inserts into Parameters leave the
        /// caller's array unchanged. With no arguments the list starts empty.
        /// </summary>
        public EventInfo(params string[] parameters)
        {
            SetParameters(new List<string>(parameters));
        }

        public int Id
        {
            get
            {
                return id;
            }

            // Left writable because the event log writer adds an offset to it for some task types.
            set
            {
                this.id = value;
            }
        }

        public EventLevel Level
        {
            get
            {
                return level;
            }

            set
            {
                level = value;
            }
        }

        public EventCategory Category
        {
            get
            {
                return category;
            }

            set
            {
                this.category = value;
            }
        }

        public bool RequireMonitoringPlanName
        {
            get
            {
                return requireMonitoringPlanName;
            }

            set
            {
                this.requireMonitoringPlanName = value;
            }
        }

        public bool RequireItemName
        {
            get
            {
                return requireItemName;
            }

            set
            {
                this.requireItemName = value;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so inserts and replacements made through it
        /// change this event's parameters.
        /// </summary>
        public List<string> Parameters
        {
            get
            {
                return this.parameters;
            }
        }

        private void SetParameters(List<string> parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// Parameters are joined with ", " inside brackets; an empty list gives "[]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Id = {0}, Category = {1}, Level = {2}," +
                " RequireMonitoringPlanName = {3}, RequireItemName = {4}, Parameters = [{5}]", Id, Category, Level,
                RequireMonitoringPlanName, RequireItemName, string.Join(", ", Parameters));
        }
    }
}
