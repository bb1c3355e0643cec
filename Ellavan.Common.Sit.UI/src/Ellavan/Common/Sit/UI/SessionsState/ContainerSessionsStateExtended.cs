/*
 * Extends a session state snapshot with the last completed time of the zero session, supports
 * cloning, and includes that time in equality and hashing. The constructor that copies an existing
 * state removes historical entries that equal the zero session's time to the second, so the zero
 * session does not appear twice. The other constructor keeps the dictionary it is given unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.UI.ExtensionsAndHelpers;

namespace Ellavan.Common.Sit.UI.SessionsState
{
  public class ContainerSessionsStateExtended : ContainerSessionsState, ICloneable
  {
    /// <summary>
    /// For example, with a zero session at 10:15:42.100, a historical key of 10:15:42.900 is
    /// removed and a key of 10:15:41 is kept.
    /// </summary>
    public ContainerSessionsStateExtended(
      ContainerSessionsState source,
      DateTime zeroSessionLastCompletedDateTime)
      : base(
        source.ZeroSessionDateTime,
        source.ZeroSessionState,
        RemoveDublicatedHistoricalSessions(source.HistoricalSessionsState, source.ZeroSessionDateTime))
    {
      ZeroSessionLastCompletedDateTime = zeroSessionLastCompletedDateTime;
    }

    public ContainerSessionsStateExtended(
      DateTime zeroSessionDateTime,
      DateTime zeroSessionLastCompletedDateTime,
      SessionState zeroSessionState,
      Dictionary<DateTime, SessionState> historicalSessionsState)
      : base(zeroSessionDateTime, zeroSessionState, historicalSessionsState)
    {
      ZeroSessionLastCompletedDateTime = zeroSessionLastCompletedDateTime;
    }

    public DateTime ZeroSessionLastCompletedDateTime { get; }

    private static Dictionary<DateTime, SessionState> RemoveDublicatedHistoricalSessions(
      Dictionary<DateTime, SessionState> historicalSessionsState,
      DateTime lastSessionDateTime)
    {      
      // A new dictionary is built, so the source state's dictionary is left unchanged.
      return historicalSessionsState
        .Where(x => !x.Key.EqualsUpToSeconds(lastSessionDateTime))
        .ToDictionary(x => x.Key, x => x.Value);
    }

    public object Clone()
    {
      // The history is copied into a new dictionary, so changes to the clone's entries do not
      // reach the original.
      return new ContainerSessionsStateExtended(
        ZeroSessionDateTime,
        ZeroSessionLastCompletedDateTime,
        ZeroSessionState,
        HistoricalSessionsState.ToDictionary(x => x.Key, x => x.Value)
      );
    }

    public override bool Equals(object obj)
    {
      ContainerSessionsStateExtended state = obj as ContainerSessionsStateExtended;
      if (state == null)
        return false;

      // The base comparison checks the zero session fields and the history entries in enumeration
      // order, and the extra time is compared only after that succeeds.
      if (base.Equals(obj))
        return ZeroSessionLastCompletedDateTime == state.ZeroSessionLastCompletedDateTime;

      return false;
    }

    public override int GetHashCode()
    {
      // Mixes the base hash with the extra time, so states that are equal under Equals produce the
      // same hash.
      int hashCode = (-1608688567 + base.GetHashCode()) * -1521134295 + ZeroSessionLastCompletedDateTime.GetHashCode();
      
      return hashCode;
    }
  }
}
