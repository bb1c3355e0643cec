/*
 * Read-only entry for one message: its text, the UTC time it last passed throttling, and its
 * level. StatusClientStorageAccessor replaces an entry rather than editing it.
 */
using System;

namespace Ellavan.Spa.Common.Sit.StatusStorage.Entity
{
  [Serializable]
  internal class StatusState
  {
    private string message;
    private DateTime lastPassed;
    private StatusLevel level;

    public StatusState(string message, DateTime lastPassed, StatusLevel level)
    {
      this.message = message;
      this.lastPassed = lastPassed;
      this.level = level;
    }

    public string Message
    {
      get { return message; }
    }

    public DateTime LastPassed
    {
      get { return lastPassed; }
    }

    public StatusLevel Level
    {
      get { return level; }
    }
  }
}
