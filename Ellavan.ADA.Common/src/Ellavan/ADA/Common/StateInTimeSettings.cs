/*
 * Holds three state-in-time settings, an enabled flag, an incremental-update flag and a day count,
 * with no validation, so ImportDays accepts zero or negative values.
 */
using System;

namespace Ellavan.ADA.Common
{
    public class StateInTimeSettings
    {
        public bool Enabled
        {
            get
            {
                return this.m_enabled;
            }
            set
            {
                this.m_enabled = value;
            }
        }
        private bool m_enabled;

        public bool IncrementalUpdate
        {
            get
            {
                return this.m_incrementalUpdate;
            }
            set
            {
                this.m_incrementalUpdate = value;
            }
        }
        private bool m_incrementalUpdate;

        public int ImportDays
        {
            get
            {
                return this.m_importDays;
            }
            set
            {
                this.m_importDays = value;
            }
        }
        private int m_importDays;

        /// <summary>
        /// Produces one "Name: value" line for each setting, each ending in Environment.NewLine,
        /// for example "Enabled: True", "IncrementalUpdate: False", "ImportDays: 7".
        /// </summary>
        public override string ToString()
        {
            var space = Environment.NewLine;
            var enabled = Enabled.ToString();
            var incrementalUpdate = IncrementalUpdate.ToString();

            return "Enabled: " + enabled + space +
                "IncrementalUpdate: " + incrementalUpdate + space +
                "ImportDays: " + ImportDays.ToString() + space;
        }
    }
}
