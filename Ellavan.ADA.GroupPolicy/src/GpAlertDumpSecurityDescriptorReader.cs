/*
 * Replaces the security descriptor on a group policy container change with one read from a fresh
 * snapshot of that policy. Read checks the change, converts it to a group policy change, and
 * GetSecurityDescriptor collects a snapshot of the policy into a temporary directory under the
 * repository's real-time directory. ProccessSecurityDescriptor reads the policy back from the
 * snapshot, saves the lines that IsSecurityDescriptor accepts, and hex-encodes the result.
 * ReplaceSecurityDescriptor then writes the old and new values into the change detail and the
 * properties context. The temporary directory is deleted afterwards, and errors raised after the
 * conversion are traced and swallowed, leaving the change as it was.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors.AlertTranslator;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.GroupPolicy.ChangeProviderEngine;
using Ellavan.ADA.GroupPolicy.Configuration;
using Ellavan.ADA.GroupPolicy.Snapshot;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Text;

namespace Ellavan.ADA.GroupPolicy
{
  /// <summary>
  /// The Group Policy alert processor for Dump Security Descriptor.
  /// </summary>
  internal class GpAlertDumpSecurityDescriptorReader
  {
    private readonly string _activeDirectoryRealTime;

    private readonly string _activeDirectoryRealTimeFolder;

    private readonly ActiveDirectoryCommonSettings _adCommonSettings;

    private readonly IGpReportReader _reader;

    private readonly ILogger _logger;

    private readonly DataCollectionType _dataCollectionType;

    /// <summary>
    /// Key in the properties context under which the descriptor is kept: the old value is read from
    /// it and the new value is written back to it.
    /// </summary>
    private static readonly string SecurityPropertyName = "secure";

    /// <summary>
    /// Initializes a new instance of the <see cref="GpAlertDumpSecurityDescriptorReader"/> class.
    /// </summary>
    /// <param name="adCommonSettings">The common settings for monitoring Active Directory.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="type">Type of the collection.</param>
    public GpAlertDumpSecurityDescriptorReader(
      ActiveDirectoryCommonSettings adCommonSettings,
      ILogger logger,
      DataCollectionType type)
    {
      _adCommonSettings = adCommonSettings;
      // Real-time directory of the scope's repository; each call to GetSecurityDescriptor creates
      // its temporary snapshot directory beneath it.
      _activeDirectoryRealTime =
        RepositoryFactory.CreateStaRepository(adCommonSettings.CommonSettings.AuditArchive, adCommonSettings.ScopeSettings).RealTimeDirectory;
      _activeDirectoryRealTimeFolder = adCommonSettings.ScopeSettings.Name;
      _logger = logger;
      // Report reader for the scope, used both to read policies back from a snapshot and to save
      // the descriptor lines.
      _reader = new GPChangeBuilder(adCommonSettings.ScopeSettings.Name, null);
      _dataCollectionType = type;
    }

    private string ScopeName => _activeDirectoryRealTimeFolder;

    private string RealTime => _activeDirectoryRealTime;

    private ActiveDirectoryCommonSettings AdCommonSettings => _adCommonSettings;

    private IGpReportReader Reader => _reader;

    private ILogger Logger => _logger;

    private DataCollectionType DataCollectionType => _dataCollectionType;

    /// <summary>
    /// Reads the specified <paramref name="change"/>.
    /// </summary>
    /// <param name="change">The change.</param>
    /// <param name="properties">The properties.</param>
    /// <exception cref="ArgumentException">Thrown when <paramref name="change"/> has no securitydescriptor property.</exception>
    public void Read(ADChangeElem change, IObjectPropertiesContext properties)
    {
      Trace.TraceInformation("{0} : Start process change.", change.ObjectPath);
      // This check sits outside the try block, so a change that is not a container with a
      // descriptor detail reaches the caller as an ArgumentException.
      if (!HasSecurityDescriptor(change))
      {
        throw new
          ArgumentException("Provided change record does not contain required properties.");
      }
      // First cannot fail here because the check above found a match; if several
      // ntSecurityDescriptor details exist, only the first one is updated.
      ADChangeDetails changeDetail = change.arrDetails.Cast<ADChangeDetails>().First(ADChangeDetailsIsSecurityDescriptor);

      var gpChange = GroupPolicyChangeConvertor.ConvertTo(change);
      try
      {
        var securityDescriptor = GetSecurityDescriptor(gpChange);
        // An empty result means snapshot collection failed or saving failed (already logged), and
        // the change keeps its original values.
        if (string.IsNullOrEmpty(securityDescriptor))
        {
          Trace.TraceError("{0} :There is no security descriptor.", change.ObjectPath);
          return;
        }

        ReplaceSecurityDescriptor(change, changeDetail, properties, securityDescriptor);
      }
      catch (Exception exception)
      {
        // Failures are only traced, so the caller sees no error and the change keeps whatever was
        // set before the exception.
        Trace.TraceError("Failed to process change for object : {0}, error : {1}", change.ObjectPath, exception.Message);
      }
    }

    private void ReplaceSecurityDescriptor(
      ADChangeElem change,
      ADChangeDetails changeDetail,
      IObjectPropertiesContext properties,
      string securityDescriptor)
    {
      string oldValue = properties.GetPropertyValue(SecurityPropertyName);
      Trace.TraceInformation("{0} : Replace old value.", change.ObjectPath);

      // A missing old value is stored as an empty string, so the detail's old value is never null.
      changeDetail.strOldVal = string.IsNullOrEmpty(oldValue) ? string.Empty : oldValue;
      changeDetail.strNewVal = securityDescriptor;
      // Writing back to the context makes later reads of the same property return this descriptor.
      properties.UpdatePropertyValue(SecurityPropertyName, securityDescriptor);
    }

    /// <summary>
    /// Check that change contains security descriptor
    /// </summary>
    public static bool HasSecurityDescriptor(ADChangeElem change)
    {

      // Only groupPolicyContainer objects qualify; any other type returns false even if it carries
      // an ntSecurityDescriptor detail.
      if ((change.strObjectType.EqualsCaseInsensitive("groupPolicyContainer")))
      {
        return change.arrDetails.Cast<ADChangeDetails>().Any(ADChangeDetailsIsSecurityDescriptor);
      }
      return false;
    }

    private static bool ADChangeDetailsIsSecurityDescriptor(ADChangeDetails details)
    {
      return details.strPropName.EqualsCaseInsensitive("ntSecurityDescriptor");
    }

    private string GetSecurityDescriptor(GPChangeElem tc)
    {
      // The finally block below removes this directory whether collection succeeds, fails or
      // throws.
      string tempPath = FileHelper.CreateTempDirectoryName(RealTime);
      try
      {
        ISnapshotInformation snapshotInformation;
        // new Guid throws on a malformed GUID string; the catch below traces it and rethrows it to
        // Read.
        if (!SnapShotINIFile(new Guid(tc.strGPOGuid), tempPath, out snapshotInformation))
        {
          return string.Empty;
        }

        return ProccessSecurityDescriptor(tc, snapshotInformation);
      }
      catch (Exception ex)
      {
        Trace.TraceError("Error occurs {0}. Get security descriptor.", ex.Message);
        throw;
      }
      finally
      {
        if (Directory.Exists(tempPath))
        {
          FileHelper.DeleteDirectorySafe(tempPath, true);
        }
      }
    }

    private bool SnapShotINIFile(Guid id, string tempPath, out ISnapshotInformation snapshotInformation)
    {
      snapshotInformation = null;

      var info = new CTaskInfo();

      // Task info is filled from the common settings first, then its save path is pointed at the
      // temporary directory, so the snapshot files land there.
      GpTaskInfoProvider.UpdateCommonLegacyConfiguration(AdCommonSettings, info);
      info.SavePath = tempPath;

      var snapshotCollector = new GPSnapshotCollector(info, DataCollectionType);
      // Failure is detected by asking the collector about this policy afterwards, not from the
      // returned snapshot information.
      snapshotInformation = snapshotCollector.Collect(DateTime.UtcNow, id);
      if (GPSnapshotCollector.IsFailedPolicy(snapshotCollector, id))
      {
        Trace.TraceError(string.Format("Failed to collect policy GUID {0}, please review the logs", id));
        return false;
      }

      return true;
    }

    private string ProccessSecurityDescriptor(
      GPChangeElem change,
      ISnapshotInformation snapshotInformation)
    {
      Trace.TraceInformation("Read policy from snapshot.");
      GPChanges gpChanges = new GPChanges();
      // First throws when no policy in the snapshot matches the GUID (compared
      // case-insensitively); this is outside the try below, so it propagates to Read's catch.
      var backupedGPO = Reader.Read(snapshotInformation.Name).First(policy => change.strGPOGuid.EqualsCaseInsensitive(policy.m_strGUID));
      Trace.TraceInformation("    The snapshot was read for policy : '{0}'", change.strGPOGuid);
      Trace.TraceInformation("    The snapshot is : '{0}'", snapshotInformation.Name);
      try
      {
        // IsSecurityDescriptor selects which lines are saved, and the saved content is returned as
        // a hex string.
        var securityDescriptor = StringUtils.ToHexString(Reader.SaveToStream(change, backupedGPO, IsSecurityDescriptor));
        return securityDescriptor;
      }
      catch (Exception ex)
      {
        // A save failure is logged as a Failed service record for the scope, and an empty string
        // is returned.
        Logger.LogRecord(new ServiceRecord(ex.Message, AdCommonSettings.ScopeSettings.Name, Status.Failed, ChangeProviderType.ChangeProvider.ToString()));
      }
      return string.Empty;
    }

    /// <summary>
    /// Checks whether the specified line holds the security descriptor.
    /// </summary>
    public bool IsSecurityDescriptor(string line)
    {
      // The line test is delegated to the converter mapped to ntSecurityDescriptor.
      var converter = AdChangeDetailMapper.Convertor("ntSecurityDescriptor") as SecurityFilteringChangeConvertor;
      return converter.IsSecurityDescriptor(line);
    }

  }

}
