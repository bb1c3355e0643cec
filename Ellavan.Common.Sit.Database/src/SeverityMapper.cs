/*
 * Extension method that converts importer severity levels to status levels, mapping Warning and
 * Error to the status levels of the same name.
 */
using System;
using Ellavan.Common.Sit;
using Ellavan.Common.SitLib.Upload.Importer;

internal static class SeverityMapper
{
  public static StatusLevel ToStatusLevel(this SeverityLevel severity)
  {
    switch (severity)
    {
      case SeverityLevel.Warning:
        return StatusLevel.Warning;
      case SeverityLevel.Error:
        return StatusLevel.Error;
      // Any other value throws ArgumentException, with the value's name placed in the message.
      default:
        throw new ArgumentException(StringResolver.ResolveString(159641572) + Enum.GetName(typeof (SeverityLevel), severity) + StringResolver.ResolveString(159641554), StringResolver.ResolveString(159641562));
    }
  }
}
