/*
 * Stores session GUIDs keyed by seconds-truncated time, kept apart for completed and not-uploaded
 * sessions, so that a later lookup with the same time and state gets the stored GUID back. When
 * nothing is stored, GetOrCreateSessionGuid returns a new GUID without saving it, so repeated
 * lookups for an unknown time return different values.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.UI.ExtensionsAndHelpers;

namespace Ellavan.Common.Sit.UI.SessionsState
{  
  public class ContainerHistoricalSessionsHolder
  {
    private readonly IDictionary<DateTime, Guid> completed;
    private readonly IDictionary<DateTime, Guid> notUploaded;

    public ContainerHistoricalSessionsHolder()
    {
      completed = new Dictionary<DateTime, Guid>();
      notUploaded = new Dictionary<DateTime, Guid>();
    }

    public void AddSession(DateTime sessionDateTime, SessionState uploadState, Guid identificator)
    {      
      DateTime sessionTime = DateTimeHelper.DiscardSeconds(sessionDateTime);
      // Sessions in any state other than NotUploaded or Completed are not stored.
      switch (uploadState)
      {
        case SessionState.NotUploaded:
          // Dictionary.Add throws ArgumentException when the truncated time is already present in
          // the same state.
          notUploaded.Add(sessionTime, identificator);
          break;
        case SessionState.Completed:
          completed.Add(sessionTime, identificator);
          break;
      }
    }

    public Guid GetOrCreateSessionGuid(DateTime sessionTime, SessionState state)
    {
      DateTime key = DateTimeHelper.DiscardSeconds(sessionTime);
      switch (state)
      {
        case SessionState.Completed:
          return completed.ContainsKey(key) ? completed[key] : Guid.NewGuid();
        case SessionState.NotUploaded:
          return notUploaded.ContainsKey(key) ? notUploaded[key] : Guid.NewGuid();
        default:
          // Only Completed and NotUploaded have GUID stores, so every other state is rejected.
          throw new ArgumentException($"Method is intended for '{SessionState.Completed}' and '{SessionState.NotUploaded}'. Input sessionState equals '{state}'.");
      }
    }
  }
}
