/*
 * Audits and corrects the security event log settings of one domain controller.
 * BuildControllerAudit fills a DomainControllerData by reading the policy template file, then the
 * remote registry, and then deciding which values must change. ApplyPolicyChanges later writes
 * those decided values back to the template file. The default maximum size is worked out once per
 * instance and is shared by every controller audited afterwards. Failures are recorded on the
 * DomainControllerData through IfException and the message fields rather than thrown to the
 * caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Configurations;

sealed class EventLogAuditor
{
    /// <summary>
    /// Not read or written by any method of this class.
    /// </summary>
    public bool HasPendingChanges = false;
    private ActiveDirectoryDomainMode CurDomainMode;
    /// <summary>
    /// The two default log sizes; GetCurrentDefaultMaxSize picks one of them by domain mode when
    /// the constructor was given -1.
    /// </summary>
    public readonly int StandardLogSize = 300032;
    public readonly int LargeDomainLogSize = 4194240;

    /// <summary>
    /// Represents list of events log enabling /setting errors
    /// </summary>
    /// <remarks></remarks>
    List<AuditSecurityEventLogResult> ReceiveErrorsList = new List<AuditSecurityEventLogResult>();
    /// <summary>
    /// Holds -1 until GetCurrentDefaultMaxSize first runs; after that it is the cached default that
    /// the max-size check compares against and that SetIfNeedSetMaxSize writes.
    /// </summary>
    private int DefaultEventLogSizeBytesInitial = -1;
    /// <summary>
    /// A value other than -1 overrides the domain-mode choice of default size.
    /// </summary>
    private int DefaultEventLogSizeBytes = -1;

    public EventLogAuditor(ActiveDirectoryDomainMode curDomainMode, int defaultEventLogSizeBytes)
    {
        CurDomainMode = curDomainMode;
        DefaultEventLogSizeBytes = defaultEventLogSizeBytes;
    }

    /// <summary>
    /// The three steps run in order because each needs the fields the one before it filled; if
    /// LoadPolicyValues fails it sets IfException, so the later checks all report that nothing
    /// needs changing.
    /// </summary>
    public DomainControllerData BuildControllerAudit (string curDomain, PolicyDCTemplateFile curDataFile)
    {
        DomainControllerData curResult = new DomainControllerData();
        curResult.DomainControllerName = curDataFile.DC_Name;
        curResult.DomainName = curDomain;
        curResult.PolicyId = curDataFile.DC_Policy_ID;
        curResult.PolicyValues = new PolicyData();
        curResult.PolicyValues.DataFile = curDataFile;
        curResult.RegistryValues = new RegistryData();
        curResult.ResultValues = new ResultsData();
        try
        {
            LoadPolicyValues(curResult);
            ReadRegistrySettings(curResult);
            ProcessDomainController(curResult);
        }
        catch (Exception exc)
        {
            curResult.IfException = true;
            // Any exception from the three steps ends up here, so the caller always gets a result
            // object back and must check IfException on it.
            curResult.ExcMessage = String.Format(ADCR_AuditResourcesUI.EventLogDetectingError, exc.Message);
            curResult.ExcStackTrace = exc.StackTrace;
            Trace.TraceError("RenewEvensLogSettingsForDC exception: {0}", exc.ToString());
        }
        return curResult;
    }

    void GetCurrentDefaultMaxSize(string curDataFile)
    {
        // Runs its body only once per instance; later calls keep the first value even if a later
        // controller is in a different domain.
        if (DefaultEventLogSizeBytesInitial == -1)
        {
            try
            {
                if (DefaultEventLogSizeBytes != -1)
                {
                    DefaultEventLogSizeBytesInitial = DefaultEventLogSizeBytes;
                }
                else if (CurDomainMode < ActiveDirectoryDomainMode.Windows2008Domain)
                {
                    DefaultEventLogSizeBytesInitial = StandardLogSize;
                }
                else
                {
                    DefaultEventLogSizeBytesInitial = LargeDomainLogSize;
                }
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.ToString());
                DefaultEventLogSizeBytesInitial = StandardLogSize;
            }

        }
    }

    public bool ApplyPolicyChanges(DomainControllerData curDC, ArrayList receiveErrors)
    {
        int value;
        bool retval = false;
        // Controllers whose audit failed are skipped, and the method returns false for them.
        if (!curDC.IfException)
        {
            try
            {
                if (curDC.ResultValues.IfNeedSetRetention)
                {
                    value=curDC.ResultValues.Retention;
                    curDC.PolicyValues.DataFile.SetValue(PolicyDCTemplateFile.SECTION_NAME, PolicyDCTemplateFile.DC_LOG_SEC_RETENTION, value.ToString());
                    // The RetentionDays key is deleted only when both the value loaded earlier and
                    // the one re-read now differ from -5.
                    if (curDC.PolicyValues.RetentionDays != -5)
                    {
                        value=Convert.ToInt32(curDC.PolicyValues.DataFile.GetValue(PolicyDCTemplateFile.SECTION_NAME, PolicyDCTemplateFile.DC_LOG_SEC_RETENTION_DAYS, PolicyDCTemplateFile.DC_HIVE_TEXT));
                        if (value != -5)
                        {
                            //If Retention Days key has valid value - delete it
                            curDC.PolicyValues.DataFile.DeleteSectionValue(PolicyDCTemplateFile.SECTION_NAME, PolicyDCTemplateFile.DC_LOG_SEC_RETENTION_DAYS);
                        }
                    }
                }
                if (curDC.ResultValues.IfNeedSetMaxSize)
                {
                    value=curDC.ResultValues.MaxSize;
                    curDC.PolicyValues.DataFile.SetValue(PolicyDCTemplateFile.SECTION_NAME, PolicyDCTemplateFile.DC_LOG_SEC_MAXSIZE, value.ToString());
                }
                // The file is written even when neither flag is set, so a true result does not
                // mean a value changed.
                curDC.PolicyValues.DataFile.WriteFile();
                if (curDC.PolicyValues.DataFile.Write_Success)
                {
                    retval = true;
                }
                else
                {
                    curDC.ExcMessage = curDC.PolicyValues.DataFile.Error;
                    // Write failures are added without a duplicate check, unlike the exception
                    // messages below, which are added only once.
                    receiveErrors.Add(curDC.ExcMessage);
                }
            }
            catch (Exception exc)
            {
                Trace.TraceError("RenewEvensLogSettingsForDC exception: {0}", exc.ToString());
                curDC.IfException = true;
                curDC.ExcMessage = exc.Message;
                curDC.ExcStackTrace = exc.StackTrace;
                string errorMessage = String.Format(ADCR_AuditResourcesUI.EventLogAdjustingError, exc.Message);
                if (!receiveErrors.Contains(errorMessage))
                {
                    receiveErrors.Add(errorMessage);
                }
            }
        }
        return retval;
    }

    public void ProcessDomainController(DomainControllerData curDC)
    {
        GetCurrentDefaultMaxSize(curDC.DomainName);
        if (GetCorrectSettingsFlag(curDC))
        {
            if (IfCorrectMaxSize(curDC))
            {
                SetIfNeedSetMaxSize(curDC);
            }
            if (IfCorrectRetention(curDC))
            {
                SetIfNeedSetRetention(curDC);
            }
        }
    }

    public bool LoadPolicyValues(DomainControllerData curDC)
    {
        // A file that failed to read or is not Unicode makes the whole audit count as failed.
        if (curDC.PolicyValues.DataFile.Read_Success && curDC.PolicyValues.DataFile.Is_Unicode)
        {
            if (curDC.PolicyValues.DataFile.Sections.ContainsKey(PolicyDCTemplateFile.SECTION_NAME))
            {
                curDC.PolicyValues.MaxSize = Convert.ToInt32(curDC.PolicyValues.DataFile.GetValue(PolicyDCTemplateFile.SECTION_NAME, PolicyDCTemplateFile.DC_LOG_SEC_MAXSIZE, PolicyDCTemplateFile.DC_HIVE_TEXT));
                curDC.PolicyValues.Retention = Convert.ToInt32(curDC.PolicyValues.DataFile.GetValue(PolicyDCTemplateFile.SECTION_NAME, PolicyDCTemplateFile.DC_LOG_SEC_RETENTION, PolicyDCTemplateFile.DC_HIVE_TEXT));
                curDC.PolicyValues.RetentionDays = Convert.ToInt32(curDC.PolicyValues.DataFile.GetValue(PolicyDCTemplateFile.SECTION_NAME, PolicyDCTemplateFile.DC_LOG_SEC_RETENTION_DAYS, PolicyDCTemplateFile.DC_HIVE_TEXT));
            }
            else
            {
                //policy may be empty but registry can have some data
                curDC.PolicyValues.IfPolicyEmpty = true;
            }
            return true;
        }
        curDC.IfException = true;
        curDC.ExcMessage = curDC.PolicyValues.DataFile.Error;
        return false;
    }

    public bool ReadRegistrySettings(DomainControllerData curDC)
    {
        Microsoft.Win32.RegistryKey registryRemoteBaseKey;
        // -5 is kept when the registry key has no value of that name, so a missing MaxSize never
        // equals the default size.
        int MaxSize = -5;
        int retention = -5;
        bool AutoBackupLogFiles = false;

        try
        {
            registryRemoteBaseKey = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, curDC.DomainControllerName);
            registryRemoteBaseKey = registryRemoteBaseKey.OpenSubKey(ADCR_AuditResources.RegKeyEventlogSecurity);
            foreach (string valName in registryRemoteBaseKey.GetValueNames())
            {
                if (valName == "Retention")
                {
                    retention = Convert.ToInt32(registryRemoteBaseKey.GetValue("Retention"));
                }
                if (valName == "MaxSize")
                {
                    // The registry value is divided by 1024 with integer division, so 20971520
                    // becomes 20480 and 1500 becomes 1.
                    MaxSize = Convert.ToInt32(registryRemoteBaseKey.GetValue("MaxSize")) / 1024; //set value in Kbytes
                }
                if (valName == "AutoBackupLogFiles")
                {
                    // Any positive stored number counts as enabled.
                    AutoBackupLogFiles = (Convert.ToInt32(registryRemoteBaseKey.GetValue("AutoBackupLogFiles")) > 0);
                }
            }
            registryRemoteBaseKey.Close();
        }
        catch (System.UnauthorizedAccessException me)
        {
            throw me;
        }
        catch (System.Security.SecurityException me)
        {
            throw me;
        }
        catch (Exception)
        {
            throw;
        }
        curDC.RegistryValues.MaxSize = MaxSize;
        curDC.RegistryValues.Retention = retention;
        curDC.RegistryValues.AutoBackupLogFiles = AutoBackupLogFiles;
        return true;
    }

    bool GetCurrentAutoBackupLogFilesValue(DomainControllerData curDC)
    {
        if (curDC.IfException)
        {
            return false;
        }
        else
        {
            return curDC.RegistryValues.AutoBackupLogFiles;
        }
    }

    /// <summary>
    /// Returns false whenever automatic backup is on, which blocks every change; otherwise it
    /// returns true if either the retention or the max-size check reports a change is needed.
    /// </summary>
    bool GetCorrectSettingsFlag(DomainControllerData curDC)
    {
        if (GetCurrentAutoBackupLogFilesValue(curDC))
        {
            return false;
        }
        if (IfCorrectRetention(curDC))
        {
            return true;
        }
        return IfCorrectMaxSize(curDC);
    }

    /// <summary>
    /// Returns true when the current size differs from the cached default, meaning a change is
    /// needed, not that the value is already correct.
    /// </summary>
    bool IfCorrectMaxSize(DomainControllerData curDC)
    {
        if (curDC.IfException)
        {
            return false;
        }
        if (curDC.PolicyValues.IfPolicyEmpty)
        {
            return (curDC.RegistryValues.MaxSize != DefaultEventLogSizeBytesInitial);
        }
        else
        {
            return (curDC.PolicyValues.MaxSize != DefaultEventLogSizeBytesInitial);
        }
    }

    /// <summary>
    /// Returns true when retention is anything other than 0, the only value this class ever sets.
    /// </summary>
    bool IfCorrectRetention(DomainControllerData curDC)
    {
        if (curDC.IfException)
        {
            return false;
        }
        if (curDC.PolicyValues.IfPolicyEmpty)
        {
            return (curDC.RegistryValues.Retention != 0);
        }
        else
        {
            return (curDC.PolicyValues.Retention != 0);
        }
    }
    void SetIfNeedSetRetention(DomainControllerData curDC)
    {
        curDC.ResultValues.IfNeedSetRetention = true;
        curDC.ResultValues.Retention = 0;
    }
    void SetIfNeedSetMaxSize(DomainControllerData curDC)
    {
        curDC.ResultValues.IfNeedSetMaxSize = true;
        curDC.ResultValues.MaxSize = DefaultEventLogSizeBytesInitial;
    }
}
