/*
 * Holds the two result lists of LogonSessionQueryPolicy.QuerySessions: RecentLogons for sessions
 * inside the search interval, and LastLogons for the sessions of the latest logon day, used when
 * none are recent. Both lists are created on first access, so the getters never return null.
 */
using Ellavan.ADA.AuditDataModel;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
  public class WorkstationData
  {
      private List<NetworkInfo> _recentLogons;
      private List<NetworkInfo> _lastLogons;

      /// <summary>
      /// Contains logon sessions within the search interval.
      /// </summary>
      public IList<NetworkInfo> RecentLogons
      {
          get
          {
              if (_recentLogons == null)
              {
                  _recentLogons = new List<NetworkInfo>();
              }
              return _recentLogons;
          }
          set
          {
              // The setter copies the items into the existing list instead of replacing it, so
              // references taken earlier see the new contents.
              RecentLogons.Clear();
              RecentLogons.AddRange(value);
          }
      }
      /// <summary>
      /// Contains the last logon activity.
      /// </summary>
      public IList<NetworkInfo> LastLogons
      {
          get
          {
              if (_lastLogons == null)
              {
                  _lastLogons = new List<NetworkInfo>();
              }
              return _lastLogons;
          }
          set
          {
              LastLogons.Clear();
              LastLogons.AddRange(value);
          }
      }
  }
}
