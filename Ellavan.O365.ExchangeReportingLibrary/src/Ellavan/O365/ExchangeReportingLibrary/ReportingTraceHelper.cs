namespace Ellavan.O365.ExchangeReportingLibrary
{
  using System;

  using Ellavan.O365.ExchangeOnline;

  /// <summary>
  /// Exchange Online reporting trace helper class
  /// </summary>
  public class ReportingTraceHelper
  {
    /// <summary>
    /// Inits item tracing for item from specific container
    /// </summary>
    /// <param name="containerGuid">Container unique identifier</param>
    /// <param name="itemGuid">Audit item unique identifier</param>
    public static void InitItemTracing(Guid containerGuid, Guid itemGuid)
    {
      // Passes null as the last argument, so item tracing is started with only the container and
      // item identifiers.
      ExchangeOnlineTraceHelper.InitItemTracing(containerGuid, itemGuid, null);
    }

    /// <summary>
    /// Inits container tracing
    /// </summary>
    /// <param name="containerGuid">Container unique identifier</param>
    public static void InitContainerTracing(Guid containerGuid)
    {
      // Passes null as the last argument, the same as item tracing, so the two entry points stay
      // consistent.
      ExchangeOnlineTraceHelper.InitContainerTracing(containerGuid, null);
    }
  }
}
