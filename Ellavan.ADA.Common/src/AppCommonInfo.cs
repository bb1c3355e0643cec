/*
 * Holds internal helpers for an audit service that reach from list-null checks to domain
 * controller analysis. ContainerLoader2 wraps directory data readers in property containers, and
 * LogonSettingsStore reads and writes one XML settings file, creating it with defaults when
 * loading fails. EventFileRegistrar hands event file names to a per-computer logon session store,
 * SddlConverter turns a binary security descriptor read from LDAP into SDDL text, and
 * XmlEventWriter streams serialized events under one root element. DomainControllerAuditor loads a
 * controller's policy template files, queries its current audit flags, and gathers conflicts and
 * errors into one result object instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.LogonEventsStorage;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.StateInTimeUpload;
using LogonSessionManagement.Common;

using Ellavan.ADA.Common.ActiveDirectoryServices;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;

/// <summary>
/// Small checks that throw ArgumentNullException, with no parameter name, on a null collection
/// rather than treating it as empty.
/// </summary>
internal static class CollectionHelpers
{
    internal static bool HasItems<T>(List<T> source)
    {
        if (source == null) throw new ArgumentNullException();
        return source.Count > 0;
    }

    /// <summary>
    /// On an empty list returns default(T), which is null for reference types and 0 for int, so
    /// callers cannot tell an empty list from a stored default value.
    /// </summary>
    internal static T FirstOrDefaultItem<T>(List<T> source)
    {
        if (source == null) throw new ArgumentNullException();
        return source.Count > 0 ? source[0] : default(T);
    }

    internal static bool HasElements<T>(T[] source)
    {
        if (source == null) throw new ArgumentNullException();
        return source.Length > 0;
    }

    /// <summary>
    /// Appends the tail of value from startIndex to its end, e.g. "abcdef" with 2 appends "cdef";
    /// startIndex equal to the length appends nothing and a larger one throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal static StringBuilder AppendSubstring(StringBuilder sb, String value, int startIndex)
    {
        return sb.Append(value, startIndex, value.Length - startIndex);
    }
}

/// <summary>
/// Each loader builds its own data reader, so the combined loaders read the same source twice, once
/// per container.
/// </summary>
internal sealed class ContainerLoader2
{
    public static IPropertyContainer LoadPropertyContainer(String dir)
    {
        return new PropertyDataContainer(EllaVanListsUtils.CreateDataReader(dir).GetData(false));
    }

    public static IPropertyContainer LoadPropertyContainer(String dir, String parent)
    {
        return new PropertyDataContainer(EllaVanListsUtils.CreateDataReader(dir, parent).GetData(false));
    }

    public static NameObjectContainer LoadNameObjectContainer(String dir1)
    {
        return new NameObjectContainer(EllaVanListsUtils.CreateDataReader(dir1).GetData(false));
    }

    public static NameObjectContainer LoadNameObjectContainer(String dir, String path)
    {
        return new NameObjectContainer(EllaVanListsUtils.CreateDataReader(dir, path).GetData(false));
    }

    /// <summary>
    /// The name-object container is listed before the property container in the composite.
    /// </summary>
    public static IPropertyContainer LoadCombinedContainer(String dir)
    {
        IPropertyContainer dimData = LoadNameObjectContainer(dir);
        IPropertyContainer periodData = LoadPropertyContainer(dir);
        return new CompositePropertyContainer(new List<IPropertyContainer> { dimData, periodData });
    }

    public static IPropertyContainer LoadCombinedContainer(String dir, String path)
    {
        IPropertyContainer dimData = LoadNameObjectContainer(dir, path);
        IPropertyContainer periodData = LoadPropertyContainer(dir, path);
        return new CompositePropertyContainer(new List<IPropertyContainer> { dimData, periodData });
    }
}

internal static class SecurityNameTypeParser
{
    /// <summary>
    /// Matching is exact and case-sensitive; any other input, including null or lower-case text,
    /// falls to the default branch instead of failing.
    /// </summary>
    internal static ConfRepSecurityNameType ParseSecurityNameType(string adminAuditActivityType)
    {
        switch (adminAuditActivityType)
        {
            case "DS":
                return ConfRepSecurityNameType.DS;
            case "ES":
                return ConfRepSecurityNameType.ES;
            case "FS":
                return ConfRepSecurityNameType.FS;
            case "SQL":
                return ConfRepSecurityNameType.SQL;
            default:
                return ConfRepSecurityNameType.VMWare;
        }
    }
}

/// <summary>
/// The settings file is always LogonSettings.xml directly under the root directory given to the
/// constructor.
/// </summary>
internal sealed class LogonSettingsStore
{
    private readonly Ellavan.Auditing.Services.ISettingsStorage<LogonSettings>
        m_logonSettingsStorage = new Ellavan.Auditing.Services.SettingsFileBackupStorage<LogonSettings>();

    private String m_filePath;

    public LogonSettingsStore(string rootDirectory)
    {
        SetSettingsPath(Path.Combine(rootDirectory, "LogonSettings.xml"));
    }

    public string GetSettingsPath()
    {
        return m_filePath;
    }

    private void SetSettingsPath(string value)
    {
        m_filePath = value;
    }

    /// <summary>
    /// When the stored file cannot be loaded, default settings are written back right away, so the
    /// file exists after the first call and later loads read those defaults.
    /// </summary>
    public void LoadSettings(out LogonSettings result)
    {
        if (!m_logonSettingsStorage.TryLoad(GetSettingsPath(), out LogonSettings fromFile))
        {
            result = new LogonSettings();
            SaveSettings(result);
        }
        else
        {
            result = fromFile;
        }
    }

    public void SaveSettings(LogonSettings value)
    {
        m_logonSettingsStorage.Save(GetSettingsPath(), value);
    }
}

/// <summary>
/// Owns the session storage for its lifetime and releases it in Dispose; no call should follow
/// Dispose.
/// </summary>
internal sealed class EventFileRegistrar : IMessageWriter, IDisposable
{
    private LogonSessionManagement.LogonSessionStorage sessionStorage;

    public EventFileRegistrar(string rootDirectory)
    {
        sessionStorage = new LogonSessionManagement.LogonSessionStorage(rootDirectory);
    }

    /// <summary>
    /// The file name is parsed first to find the computer whose processing session receives it.
    /// </summary>
    public void WriteMessage(string fileName)
    {
        Exception exc = null;
        EllaVanEventFile file = new EllaVanEventFile(fileName);

        using (LogonSessionManagement.Interfaces.ILogonProcessingSession session = sessionStorage.OpenProcessingContext(file.ComputerName))
        {
            // A failed registration is caught and traced only after the session has been disposed,
            // so it never reaches the caller; errors from parsing the name or opening the session
            // still propagate.
            try
            {
                session.RegisterFile(fileName);
            }
            catch (Exception ex)
            {
                exc = ex;
            }
        }

        if (exc != null)
        {
            Trace.TraceError("[LogonSessionWriter::RegisterFile] An error occurred while registering the file {0}: {1}", fileName, exc);
        }
    }

    public void Dispose()
    {
        if (sessionStorage != null)
        {
            sessionStorage.Dispose();
        }
    }
}

internal sealed class SddlConverter : LdapValueReader
{
    /// <summary>
    /// Only the first value is converted, as a binary security descriptor rendered to SDDL with
    /// every section included; empty input or an empty SDDL string yields an empty list.
    /// </summary>
    public override List<string> ReadValues(object[] values, string propertyName)
    {
        try
        {
            List<string> result = new List<string>();
            if (values.Length > 0)
            {
                // A value that is not a byte array throws InvalidCastException here, which is
                // traced below and rethrown.
                byte[] data = (byte[])values[0];
                System.DirectoryServices.ActiveDirectorySecurity security = new System.DirectoryServices.ActiveDirectorySecurity();
                security.SetSecurityDescriptorBinaryForm(data);
                string typedValue = security.GetSecurityDescriptorSddlForm(System.Security.AccessControl.AccessControlSections.All);
                if (!String.IsNullOrEmpty(typedValue))
                    result.Add(typedValue);
            }

            return result;
        }
        catch (Exception ex)
        {
            Trace.TraceError("Error while reading a value {0} of ntSecurityDescriptor, exception - {1}.", propertyName, ex.ToString());
            throw;
        }
    }

    /// <summary>
    /// Reports Byte, matching the byte[] cast that ReadValues applies to each value it reads.
    /// </summary>
    public override ArrayTypes GetArrayType()
    {
        return ArrayTypes.Byte;
    }
}

/// <summary>
/// The root element is opened lazily on the first write and closed in Dispose, so a writer that
/// never received events leaves an empty file.
/// </summary>
internal sealed class XmlEventWriter : IDisposable
{
    private XmlWriter m_writer;
    private bool m_started;

    private XmlEventWriter(Stream stream, bool closeOutput)
    {
        XmlWriterSettings settings = new XmlWriterSettings() { CloseOutput = closeOutput, Indent = true, Encoding = Encoding.UTF8 };
        m_writer = XmlWriter.Create(stream, settings);
    }

    /// <summary>Writes events to a new file (an existing one is replaced); the writer closes it.</summary>
    internal XmlEventWriter(string fileName)
        : this(new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None), true)
    {
    }

    /// <summary>
    /// Calling it with an empty sequence still starts the document, so Dispose will then write a
    /// root element with no children.
    /// </summary>
    internal void WriteEvents(IEnumerable<AALResult._Event> events)
    {
        if (!m_started)
        {
            m_writer.WriteStartDocument();
            m_writer.WriteStartElement(ResourceStrings.GetString(-1403014987));
            m_started = true;
        }

        foreach (AALResult._Event ev in events)
        {
            WriteRawEvent(m_writer, ev);
        }
    }

    internal void WriteEvent(AALResult._Event ev)
    {
        WriteEvents(new AALResult._Event[] { ev });
    }

    /// <summary>
    /// WriteRaw inserts the serialized text as is, without the writer escaping or checking it.
    /// </summary>
    private static void WriteRawEvent(XmlWriter writer, AALResult._Event ev)
    {
        writer.WriteRaw(SerializeEvent(ev));
    }

    public void Dispose()
    {
        if (m_writer != null)
        {
            if (m_started)
            {
                m_writer.WriteEndElement();
                m_writer.WriteEndDocument();
            }
            m_writer.Close();
            m_writer = null;
        }
    }

    /// <summary>
    /// A new XmlSerializer is created for the runtime type on every call.
    /// </summary>
    public static string SerializeEvent(AALResult._Event ev)
    {
        // The single empty qualified name keeps the serializer from adding the usual xsi and xsd
        // namespace declarations to each event.
        XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });
        XmlSerializer serializer = new XmlSerializer(ev.GetType());
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        // The XML declaration is left out because the fragment is embedded inside the outer
        // document by WriteRawEvent.
        settings.OmitXmlDeclaration = true;
        using (StringWriter stringWriter = new StringWriter())
        {
            using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
            {
                serializer.Serialize(writer, ev, namespaces);
                return stringWriter.ToString();
            }
        }
    }
}

/// <summary>
/// Analyzes one domain controller against a named policy, identified by its GUID, and reports
/// findings through DomainControllerAuditData.
/// </summary>
internal sealed class DomainControllerAuditor
{
    private String _dcName;
    private String _domainName;
    private String _domainDN;
    private String _policyName;
    private String _policyGuid;
    private Boolean _isLogonEventsAudit;

    private AuditPolicyTuner _adTuner;
    private EventLogAuditor _eventLogAuditor;
    private AuditLogonEventsTuner _logonEventsAuditTuner;

    public DomainControllerAuditor(DomainControllerInfo dc, String policyName, String policyGuid, Boolean isLogonEventsAudit)
    {
        _dcName = dc.Name;
        _domainDN = dc.DomainDN;
        _domainName = dc.DomainName;
        _policyName = policyName;
        _policyGuid = policyGuid.ToUpper();
        _isLogonEventsAudit = isLogonEventsAudit;

        _adTuner = new AuditPolicyTuner();
        // The -1 is passed through as given.
        _eventLogAuditor = new EventLogAuditor(dc.DomainMode, -1);
        _logonEventsAuditTuner = new AuditLogonEventsTuner();
    }

    /// <summary>
    /// Any exception from locating policies, querying audit status or checking templates becomes an
    /// error record in the returned data, so the caller always receives a result.
    /// </summary>
    public DomainControllerAuditData AnalyzeDomainController()
    {
        IEnumerable<Policy> enumerableInfo = null;
        DomainControllerAuditData adata = new DomainControllerAuditData(_dcName, _domainName);

        try
        {
            enumerableInfo = GroupPolicyLocator.GetDomainControllersPolicies(_dcName);
            // The policies are located before EvaluatePolicyStatus queries the controller, since
            // C# evaluates arguments in order.
            CheckDomainControllerEvents(adata, enumerableInfo, EvaluatePolicyStatus());
        }
        catch (Exception ex)
        {
            Trace.TraceError(Ellavan.ADA.Common.Resources.EllavanLoggingRecords.ErrorAnalyzePolicyDC, _dcName, ex);
            adata.Errors.Add(new ServiceRecord(String.Format(Ellavan.ADA.Common.Resources.EllavanLoggingRecords.ErrorAnalyzePolicyDC, _dcName, ex.Message),
               _domainName, Status.Error, ChangeProviderType.Common.ToString()));
        }

        return adata;
    }

    private void CheckDomainControllerEvents(DomainControllerAuditData adata, IEnumerable<Policy> enumerableInfo, AuditStatus status)
    {
        IList<PolicyDCTemplateFile> list = PolicyTemplateLoader.LoadPolicyTemplates(_domainName, _dcName, enumerableInfo);
        // Walking backwards lets RemoveAt drop entries without skipping the next item; a removed
        // file is reported only when it carries an error text.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            PolicyDCTemplateFile dc_pol = list[i];
            if (!dc_pol.Read_Success || !dc_pol.Is_Unicode)
            {
                if (!String.IsNullOrEmpty(dc_pol.Error))
                    adata.Errors.Add(new ServiceRecord(String.Format(Ellavan.ADA.Common.Resources.EllavanLoggingRecords.ErrorAnalyzePolicyDC, dc_pol.DC_Name, dc_pol.Error),
                       _domainName, Status.Error, ChangeProviderType.Common.ToString()));

                list.RemoveAt(i);
            }
        }

        foreach (PolicyDCTemplateFile dc_pol in list)
        {
            // The file whose policy ID matches the configured GUID, ignoring case, is recorded as
            // the chosen policy and not checked for conflicts; with several matches the last one
            // wins.
            if (string.Compare(dc_pol.DC_Policy_ID, _policyGuid, true) == 0)
            {
                adata.ChosenPolicyFile = dc_pol;
                continue;
            }

            if (!dc_pol.Read_Success)
            {
                adata.Errors.Add(new ServiceRecord(String.Format(Ellavan.ADA.Common.Resources.EllavanLoggingRecords.ErrorAnalyzePolicyDC, dc_pol.DC_Name, dc_pol.Error),
                   _domainName, Status.Error, ChangeProviderType.Common.ToString()));
                continue;
            }

            // Event log consistency is checked for every other file regardless of the controller's
            // audit status.
            ConflictCategories category = ConflictCategories.None;
            DomainControllerData domainData = _eventLogAuditor.BuildControllerAudit(_domainName, dc_pol);
            category = ConflictClassifier.DetectConflictCommonConsistency(domainData);
            if (category != ConflictCategories.None)
                AddConflict(adata, dc_pol, ConflictGroups.EventLog, category);

            if (!String.IsNullOrEmpty(domainData.ExcMessage))
                adata.Errors.Add(new ServiceRecord(String.Format(Ellavan.ADA.Common.Resources.EllavanLoggingRecords.ErrorAnalyzePolicyDC, dc_pol.DC_Name, domainData.ExcMessage),
                   _domainName, Status.Error, ChangeProviderType.Common.ToString()));

            // Audit policy settings are checked only when legacy auditing is off or the audit
            // policy is not configured on the controller.
            if (!status.IsLegacyAuditEnabled() || !status.IsAuditPolicyConfigured())
            {
                category = ConflictCategories.None;
                AuditPolicyResult auditRes = _adTuner.CheckAuditPolicySettings(_domainDN, dc_pol, _policyName);
                category = ConflictCategoryClassifier.ClassifyConflicts(auditRes);
                if (category != ConflictCategories.None)
                    AddConflict(adata, dc_pol, ConflictGroups.Auditing, category);

                if (!String.IsNullOrEmpty(auditRes.Error))
                    adata.Errors.Add(new ServiceRecord(String.Format(Ellavan.ADA.Common.Resources.EllavanLoggingRecords.ErrorAnalyzePolicyDC, dc_pol.DC_Name, auditRes.Error),
                       _domainName, Status.Error, ChangeProviderType.Common.ToString()));
            }

            // Logon event settings are checked only when the caller asked for them and the
            // controller does not already report them enabled.
            if (_isLogonEventsAudit)
            {
                if (!status.IsLogonEventsAuditEnabled())
                {
                    category = ConflictCategories.None;
                    AuditLogonEventsData auditLogonData = _logonEventsAuditTuner.CheckAuditLogonEventsSettings(dc_pol);
                    category = AuditLogonSettingsValidator.ValidateSettings(auditLogonData);
                    if (category != ConflictCategories.None)
                        AddConflict(adata, dc_pol, ConflictGroups.Auditing, category);

                    if (!String.IsNullOrEmpty(auditLogonData.Error))
                        adata.Errors.Add(new ServiceRecord(String.Format(Ellavan.ADA.Common.Resources.EllavanLoggingRecords.ErrorAnalyzePolicyDC, dc_pol.DC_Name, auditLogonData.Error),
                           _domainName, Status.Error, ChangeProviderType.Common.ToString()));
                }
            }
        }
    }

    /// <summary>
    /// Both the event log and auditing checks go through here, so a single file can add more than
    /// one conflict, each with its own group and category.
    /// </summary>
    private static void AddConflict(DomainControllerAuditData adata, PolicyDCTemplateFile dcPolicyData, ConflictGroups conflictGroup, ConflictCategories category)
    {
        adata.AuditConflicts.Add(new AuditConflict()
        {
            ConflictType = conflictGroup,
            DcName = dcPolicyData.DC_Name,
            PolicyName = dcPolicyData.Policy_Display_Name,
            DomainName = adata.DomainName,
            ConflictCategories = category
        });
    }

    /// <summary>
    /// Reads the three flags from the controller; the initial false values are always replaced by
    /// the out parameters.
    /// </summary>
    private AuditStatus EvaluatePolicyStatus()
    {
        bool auditPolicyConfigured = false, legacyAuditEnabled = false, logonEventsAuditEnabled = false;
        var dumper = new AdDumperSta();
        dumper.GetAuditStatus(_dcName, out auditPolicyConfigured, out legacyAuditEnabled, out logonEventsAuditEnabled);

        var status = new AuditStatus();
        status.SetLegacyAuditEnabled(legacyAuditEnabled);
        status.SetAuditPolicyConfigured(auditPolicyConfigured);
        status.SetLogonEventsAuditEnabled(logonEventsAuditEnabled);
        return status;
    }

    /// <summary>
    /// Mutable holder for the three flags, set once in EvaluatePolicyStatus and only read
    /// afterwards.
    /// </summary>
    private sealed class AuditStatus
    {
        private bool _auditPolicyConfigured;
        private bool _legacyAuditEnabled;
        private bool _logonEventsAuditEnabled;

        public bool IsAuditPolicyConfigured()
        {
            return _auditPolicyConfigured;
        }

        public void SetAuditPolicyConfigured(bool value)
        {
            _auditPolicyConfigured = value;
        }

        public bool IsLegacyAuditEnabled()
        {
            return _legacyAuditEnabled;
        }

        public void SetLegacyAuditEnabled(bool value)
        {
            _legacyAuditEnabled = value;
        }

        public bool IsLogonEventsAuditEnabled()
        {
            return _logonEventsAuditEnabled;
        }

        public void SetLogonEventsAuditEnabled(bool value)
        {
            _logonEventsAuditEnabled = value;
        }
    }
}
