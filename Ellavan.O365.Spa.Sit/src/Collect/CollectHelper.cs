/*
 * Builds the objects that a SharePoint Online collection run needs, using a CollectConfiguration.
 * GetCollector gets the endpoint configuration from the item id and opens an authenticated client
 * in user or app mode. It reads the tenant name through that client, picks or derives the admin
 * URL, tunes the connection limit and debug settings, and passes all of these to a new
 * SnapshotCollector. CreateConnection and GetSubscriptionInfoReader wrap an existing authenticated
 * client, turning the same configuration values into retry, timeout and credential options. The
 * static logger is shared by every caller and is replaced on each GetCollector call.
 */
using System;

using Common.Logging;

using Ellavan.AuditCore;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.O365.Spa.AzureApi;
using CloudConnection = Ellavan.O365.Spa.AzureApi.CloudConnection;
using Ellavan.O365.Spa.Core.Common;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Sit.AIC;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Sit.Collect.Consumer;
using Ellavan.O365.Spa.Sit.Collect.Consumer.UsageStatistics;
using Ellavan.O365.Spa.Sit.Collect.Snapshot;
using Ellavan.O365.Spa.Sit.SpoSubscriptions;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.O365.Spa.Sit.Collect
{
  /// <summary>
  ///     Class of create tools for collecting
  /// </summary>
  static class CollectHelper
  {
    /// <summary>
    /// Because this field is static, the logger passed to the most recent GetCollector call
    /// receives every later GetAdminUrl message, whichever collector caused it.
    /// </summary>
    private static ILog _logger = O365.Spa.Sit.Collect.Common.LogHelper.CollectLog;

    public static SnapshotCollector GetCollector(HostItemKey item, CollectConfiguration config,
      ICollectConsumer consumer, ICollectStatus status, ICollectUsageStatisticsConsumer statisticsConsumer, ILog logger,
      CancellationToken cancellationToken)
    {
      _logger = logger;

      // ItemId must parse as a Guid, or Guid.Parse throws before any connection is opened.
      ApiEndpointConfig endpointConfig = ServiceHelper.GetEndpointConfig(Guid.Parse(item.ItemId));
      IAuthenticatedClient connection = CreateConnectionByConnectInfo(config.ConnectInfo, endpointConfig);
      // The tenant name comes from the opened connection. It is only used to build the admin URL
      // when the configuration gives none.
      string tenantName = ServiceHelper.GetTenantName(connection);
      string adminUrl = GetAdminUrl(config.ConnectInfo, tenantName, endpointConfig);

      // The service point is looked up by the process-query URL built from the admin URL, so this
      // step has to follow GetAdminUrl.
      InitServicePoint(config, adminUrl);
      return new SnapshotCollector(item, adminUrl, tenantName, connection, endpointConfig, consumer, config, status, statisticsConsumer, logger,
        cancellationToken);
    }

    private static void InitDebugConfiguration(DebugConfiguration debugConfig)
    {
      debugConfig.MaxListItems = -1;
      debugConfig.TraceListItemsMetrics = true;
      debugConfig.MinListItemsStats = 10;
    }

    /// <summary>
    /// An admin URL set in the connection settings is used as given. Only a null or empty one falls
    /// back to a URL generated from the tenant name and the endpoint's SharePoint domain, and each
    /// branch logs which source it used.
    /// </summary>
    private static string GetAdminUrl(ConnectInfo connectInfo, string tenantName, ApiEndpointConfig endpointConfig)
    {
      string adminUrl;
      if (!string.IsNullOrEmpty(connectInfo.AdminUrl))
      {
        adminUrl = connectInfo.AdminUrl;
        _logger.Info("Admin api url received from external config: " + adminUrl);
      }
      else
      {
        adminUrl = RequestHelper.GenerateSharepointAdminUrlFromTenantName(tenantName, endpointConfig.SharepointDomain);
        _logger.Info("Admin api url generated from tenant name: " + adminUrl);
      }

      return adminUrl;
    }

    private static void InitServicePoint(CollectConfiguration config, string adminUrl)
    {
      // A System.Net service point covers all requests to that URI's scheme, host and port, so the
      // limit set below applies to every request the process makes there.
      var servicePoint = System.Net.ServicePointManager.FindServicePoint(new Uri(RequestHelper.GetProcessQueryUrl(adminUrl)));

      // The limit is only raised for more than two threads; with 1 or 2 threads the service point
      // keeps its current limit. For example, ThreadsCount 8 gives ConnectionLimit 8.
      if (config.SitConfiguration.ThreadsCount > 2)
      {
        servicePoint.ConnectionLimit = config.SitConfiguration.ThreadsCount;
      }

      // Overwrites the debug settings with fixed values at every collector setup, whatever the
      // configuration held.
      InitDebugConfiguration(config.DebugConfiguration);
    }

    /// <summary>
    /// Off signs in with the user name and password plus the native app id and name. ClientSecret
    /// needs a non-empty tenant name and app id and a non-null secret, and throws
    /// ArgumentNullException naming whichever is missing. Any other mode throws ArgumentException
    /// carrying the mode's numeric value.
    /// </summary>
    private static IAuthenticatedClient CreateConnectionByConnectInfo(ConnectInfo connectInfo, ApiEndpointConfig endpointConfig)
    {
      switch (connectInfo.CaMode)
      {
        case CommonAppMode.Off:
          return ServiceHelper.CreateUserConnection(connectInfo.UserName, connectInfo.Password, new AppProperties
          {
            AppId = connectInfo.NativeAppId,
            AppName = connectInfo.NativeAppName,
          }, endpointConfig);

        case CommonAppMode.ClientSecret:
          if (string.IsNullOrEmpty(connectInfo.CaTenantName))
          {
            throw new ArgumentNullException("connectInfo.CaTenantName");
          }

          if (string.IsNullOrEmpty(connectInfo.CaAppId))
          {
            throw new ArgumentNullException("connectInfo.CaAppId");
          }

          if (connectInfo.CaClientSecret == null)
          {
            throw new ArgumentNullException("connectInfo.CaClientSecret");
          }

          return ServiceHelper.CreateAppConnection(connectInfo.CaTenantName, connectInfo.CaAppId, connectInfo.CaClientSecret, endpointConfig);

        default:
          throw new ArgumentException(string.Format("Common app mode {0} is unknown.", (int) connectInfo.CaMode));
      }
    }

    /// <summary>
    /// Tenant and app id come from the authenticated client. The connection options and the token
    /// options share one error handler and one RequestOptions, so retries and the simple-request
    /// timeout behave the same for data calls and token calls. All timeouts and the network-error
    /// delay are read as milliseconds.
    /// </summary>
    public static CloudConnection CreateConnection(IAuthenticatedClient authenticatedWebClient, SnapshotType type, CollectConfiguration config,
      ApiEndpointConfig endpointConfig, ICertificate certificate = null)
    {
      var connectInfo = config.ConnectInfo;
      var requestConfig = config.RequestConfiguration;
      var membershipConfiguration = config.MembershipConfiguration;
      ILog logger;
      // Sit and Teams log under the error handler's type logger, and Aic logs under the AIC API
      // log path. Any other type throws ArgumentOutOfRangeException before anything is built.
      switch (type)
      {
        case SnapshotType.Sit:
        case SnapshotType.Teams:
          logger = LogManager.GetLogger<AzureCloudErrorHandler>();
          break;

        case SnapshotType.Aic:
          logger = LogManager.GetLogger(AicLoggerPath.AzureApiAicLogPath);
          break;

        default:
          throw new ArgumentOutOfRangeException("snapshotType", type, null);
      }

      var errorHandler = new AzureCloudErrorHandler(requestConfig.AzureThrottlingErrorRetryMaxCount,
        requestConfig.AzureNetworkErrorRetryMaxCount, TimeSpan.FromMilliseconds(requestConfig.AzureNetworkErrorDelay), logger);
      var requestOptions = new RequestOptions {TimeOut = TimeSpan.FromMilliseconds(membershipConfiguration.SimpleRequestTimeout)};

      string userName;
      System.Security.SecureString secret;
      // In user mode the password is the secret. In every other mode the user name is empty and
      // the client secret is sent instead.
      if (connectInfo.CaMode == CommonAppMode.Off)
      {
        userName = connectInfo.UserName;
        secret = connectInfo.Password;
      }
      else
      {
        userName = string.Empty;
        secret = connectInfo.CaClientSecret;
      }

      var options = new CloudConnectionOptions
      {
        Tenant = authenticatedWebClient.TenantId,
        ClientAppId = authenticatedWebClient.ClientId,
        UserName = userName,
        Secret = secret,
        RequestTimeout = TimeSpan.FromMilliseconds(membershipConfiguration.RequestTimeout),
        WebRequestOptions = requestOptions,
        ErrorHandler = errorHandler,
        Certificate = certificate,
      };

      var tokenRequestOptions = new TokenRequestOptions(endpointConfig.AzureADAuthenticationEndpoint)
      {
        MinGapBeforeExpiration = TimeSpan.FromMilliseconds(membershipConfiguration.MinGapBeforeExpiration),
        ErrorHandler = errorHandler,
        RequestTimeout = TimeSpan.FromMilliseconds(membershipConfiguration.RequestTimeout),
        WebRequestOptions = requestOptions,
      };

      return new CloudConnection(options, tokenRequestOptions, logger);
    }

    /// <summary>
    /// Builds options the same way as CreateConnection, with these differences: the error handler
    /// always logs under its own type, the tenant comes from the client's Tenant property, and no
    /// certificate is set. The reader also receives the Graph endpoint and the service endpoints
    /// domain.
    /// </summary>
    public static SubscriptionInfoReader GetSubscriptionInfoReader(IAuthenticatedClient webClient, CollectConfiguration config,
      ApiEndpointConfig endpointConfig, ILog logger)
    {
      var connectInfo = config.ConnectInfo;
      var requestConfig = config.RequestConfiguration;
      var membershipConfiguration = config.MembershipConfiguration;
      var errorHandler = new AzureCloudErrorHandler(requestConfig.AzureThrottlingErrorRetryMaxCount,
        requestConfig.AzureNetworkErrorRetryMaxCount, TimeSpan.FromMilliseconds(requestConfig.AzureNetworkErrorDelay),
        LogManager.GetLogger<AzureCloudErrorHandler>());
      var requestOptions = new RequestOptions {TimeOut = TimeSpan.FromMilliseconds(membershipConfiguration.SimpleRequestTimeout)};
      string userName;
      System.Security.SecureString secret;
      if (connectInfo.CaMode == CommonAppMode.Off)
      {
        userName = connectInfo.UserName;
        secret = connectInfo.Password;
      }
      else
      {
        userName = string.Empty;
        secret = connectInfo.CaClientSecret;
      }

      var options = new CloudConnectionOptions
      {
        Tenant = webClient.Tenant,
        ClientAppId = webClient.ClientId,
        UserName = userName,
        Secret = secret,
        RequestTimeout = TimeSpan.FromMilliseconds(membershipConfiguration.RequestTimeout),
        WebRequestOptions = requestOptions,
        ErrorHandler = errorHandler,
      };

      var tokenRequestOptions = new TokenRequestOptions(endpointConfig.AzureADAuthenticationEndpoint)
      {
        MinGapBeforeExpiration = TimeSpan.FromMilliseconds(membershipConfiguration.MinGapBeforeExpiration),
        ErrorHandler = errorHandler,
        RequestTimeout = TimeSpan.FromMilliseconds(membershipConfiguration.RequestTimeout),
        WebRequestOptions = requestOptions,
      };

      return new SubscriptionInfoReader(options, tokenRequestOptions, endpointConfig.AzureADGraphEndpoint,
        endpointConfig.ServiceEndpointsDomain,
        logger);
    }
  }
}
