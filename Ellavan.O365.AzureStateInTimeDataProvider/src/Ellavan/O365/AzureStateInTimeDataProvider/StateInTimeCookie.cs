/*
 * Holds the state of one session as four mutable fields and gives it value equality over all four.
 * Two cookies are equal only when every field matches.
 */
using System;

namespace Ellavan.O365.AzureStateInTimeDataProvider
{
    public class StateInTimeCookie 
    {
        private Guid monitoringPlan;
        private Guid scopeItemId;
        private DateTime session;
        private Guid lastAccessed;

        public Guid MonitoringPlan
        {
            get { return monitoringPlan; }
            set { monitoringPlan = value; }
        }

        public Guid ScopeItem
        {
            get { return scopeItemId; }
            set { scopeItemId = value; }
        }

        public DateTime Session
        {
            get { return session; }
            set { session = value; }
        }

        public Guid LastAccessed
        {
            get { return lastAccessed; }
            set { lastAccessed = value; }
        }

        #region hash code overloading
        public override int GetHashCode()
        {
            // XOR of the four hashes keeps equal cookies on equal hashes. Changing a field after
            // the cookie is stored as a dictionary key leaves it in a bucket that lookups no
            // longer reach.
            return MonitoringPlan.GetHashCode() ^ ScopeItem.GetHashCode() ^ Session.GetHashCode()
                ^ LastAccessed.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a StateInTimeCookie, or null, compares unequal.
            StateInTimeCookie other = obj as StateInTimeCookie;
            if (other == null) return false;

            return Equals(other);
        }

        public bool Equals(StateInTimeCookie other)
        {
            if (other == null) return false;
            return MonitoringPlan == other.MonitoringPlan && ScopeItem == other.ScopeItem &&
                   Session == other.Session && LastAccessed == other.LastAccessed;
        }
         #endregion
    }
}
