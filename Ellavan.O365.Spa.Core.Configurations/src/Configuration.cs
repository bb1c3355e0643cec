/*
 * Gathers one configuration: three switches, a tenant name, three time spans, an admin URL, an
 * account, and nested audit, report, request, app and certificate settings. The default
 * constructor leaves the switches false and the time spans zero, creates a fresh object for each
 * nested part, and leaves UserTenantName and AdminUrl null. The copy constructor copies the scalar
 * values and builds each nested part from the source's part through that part's own copy
 * constructor. The copy therefore gets separate nested objects, except where such a constructor
 * shares data, as CertificateSettings does with its certificate map.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
// The managed object's account stands in Ellavan.Spa.Common.
using Account = Ellavan.Spa.Common.Account;

namespace Ellavan.O365.Spa.Core.Configurations.Interfaces
{
  public class Configuration
  {
    private bool automaticAuditConfiguration;
    private bool enabled;
    private bool collectWorkstation;
    private string userTenantName;
    private TimeSpan synchronizeTimePeriod;
    private TimeSpan synchronizationTaskWaitTimeout;
    private TimeSpan startDailyTaskTime;
    private AuditConfiguration auditConfiguration;
    private ReportConfiguration reportConfiguration;
    private AppProperties appProperties;
    /// <summary>
    /// Because account is readonly and Account has only a getter, it is assigned once in a
    /// constructor; after that it can change only through its own members.
    /// </summary>
    private readonly Account account;
    private RequestConfiguration requestConfiguration;
    private CertificateSettings certificateSettings;
    private string adminUrl;

    public Configuration()
    {
      Enabled = false;
      AutomaticAuditConfiguration = false;
      CollectWorkstation = false;
      // default(TimeSpan) is TimeSpan.Zero, so all three spans start at zero length until a caller
      // sets them.
      SynchronizeTimePeriod = default(TimeSpan);
      SynchronizationTaskWaitTimeout = default(TimeSpan);
      StartDailyTaskTime = default(TimeSpan);
      AuditConfiguration = new AuditConfiguration();
      ReportConfiguration = new ReportConfiguration();
      account = new Account();
      RequestConfiguration = new RequestConfiguration();
      AppProperties = new AppProperties();
      CertificateSettings = new CertificateSettings();
    }

    public Configuration(Configuration other)
    {
      if (other == null)
      {
        // A null source throws ArgumentNullException before any field is assigned.
        throw new ArgumentNullException(ResourceStringDecoder.GetString(-1207239215));
      }

      AutomaticAuditConfiguration = other.AutomaticAuditConfiguration;
      Enabled = other.Enabled;
      CollectWorkstation = other.CollectWorkstation;
      UserTenantName = other.UserTenantName;
      SynchronizeTimePeriod = other.SynchronizeTimePeriod;
      SynchronizationTaskWaitTimeout = other.SynchronizationTaskWaitTimeout;
      StartDailyTaskTime = other.StartDailyTaskTime;
      // The setters accept null. If a source's AuditConfiguration, AppProperties or
      // CertificateSettings was set to null, copying it throws ArgumentNullException from that
      // part's copy constructor.
      AuditConfiguration = new AuditConfiguration(other.AuditConfiguration);
      ReportConfiguration = new ReportConfiguration(other.ReportConfiguration);
      // The account is built from the source's Account rather than shared. Since the field is
      // readonly, this is the only way a copy gets its own account.
      account = new Account(other.Account);
      RequestConfiguration = new RequestConfiguration(other.RequestConfiguration);
      AppProperties = new AppProperties(other.AppProperties);
      CertificateSettings = new CertificateSettings(other.CertificateSettings);
      AdminUrl = other.AdminUrl;
    }

    public bool AutomaticAuditConfiguration
    {
      get
      {
        return automaticAuditConfiguration;
      }

      set
      {
        automaticAuditConfiguration = value;
      }
    }

    public bool Enabled
    {
      get
      {
        return enabled;
      }

      set
      {
        enabled = value;
      }
    }

    public bool CollectWorkstation
    {
      get
      {
        return collectWorkstation;
      }

      set
      {
        collectWorkstation = value;
      }
    }

    public string UserTenantName
    {
      get
      {
        return userTenantName;
      }

      set
      {
        userTenantName = value;
      }
    }

    public TimeSpan SynchronizeTimePeriod
    {
      get
      {
        return synchronizeTimePeriod;
      }

      set
      {
        synchronizeTimePeriod = value;
      }
    }

    public TimeSpan SynchronizationTaskWaitTimeout
    {
      get
      {
        return synchronizationTaskWaitTimeout;
      }

      set
      {
        synchronizationTaskWaitTimeout = value;
      }
    }

    public TimeSpan StartDailyTaskTime
    {
      get
      {
        return startDailyTaskTime;
      }

      set
      {
        startDailyTaskTime = value;
      }
    }

    public AuditConfiguration AuditConfiguration
    {
      get
      {
        return auditConfiguration;
      }

      set
      {
        auditConfiguration = value;
      }
    }

    public ReportConfiguration ReportConfiguration
    {
      get
      {
        return reportConfiguration;
      }

      set
      {
        reportConfiguration = value;
      }
    }

    public AppProperties AppProperties
    {
      get
      {
        return appProperties;
      }

      set
      {
        appProperties = value;
      }
    }

    public Account Account
    {
      get
      {
        return account;
      }
    }

    public RequestConfiguration RequestConfiguration
    {
      get
      {
        return requestConfiguration;
      }

      set
      {
        requestConfiguration = value;
      }
    }

    public CertificateSettings CertificateSettings
    {
      get
      {
        return certificateSettings;
      }

      set
      {
        certificateSettings = value;
      }
    }


    public string AdminUrl
    {
      get
      {
        return adminUrl;
      }

      set
      {
        adminUrl = value;
      }
    }
  }
}
