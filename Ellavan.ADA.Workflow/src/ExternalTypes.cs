// Lost from the tree: types of the product's collector, management and reporting assemblies that
// are not in it, which this part's files name. Written from their callers, with only the members
// they use. Their values are hidden in the product: as with the string-decoder stand-in
// (ResourceStrings.Standin.cs), each holds its own name as text; an id parsed as a Guid from one
// fails at run time and the caller's error path runs.
namespace Ellavan.Auditing.Management
{
    public static class ManagementConstants
    {
        // AdContainerCommonWorkflow looks its provider type up by the audited-system id each container
        // passes (006's, 015's and 017's settings), so each subsystem id is that audited system's id.
        public const string ActiveDirectoryReportingSubsystemGuid = "8C63E732-B569-4357-91A6-3F29BB5E35D2";
        public const string ExchangeReportingSubsystemGuid = "FD9992AF-65F1-4A23-85FF-B5916C250A23";
        public const string GroupPolicyReportingSubsystemGuid = "E1713E21-6A4F-4ef5-B01F-28C7F4FBB40C";
    }

    /// <summary>The licensing product area AdContainerCommonWorkflow asks the expiry message for.</summary>
    public static class Constant
    {
        public const string LicensingSubsystemProductArea = "LicensingSubsystemProductArea";
    }
}

namespace Ellavan.ADA.Collector.Graph
{
    public static class GraphChangeProvider
    {
        // The Group Policy audited system's (017 GroupPolicySettings), which 017's workflow manager passes:
        // SnapshotChangeProviderBuilder gives it the MSP user counter.
        public const string AuditSystemId = "E1713E21-6A4F-4ef5-B01F-28C7F4FBB40C";
    }
}

// SnapshotChangeProviderBuilder names it beside GraphChangeProvider and imports no AD collector
// namespace: it stands with the native change providers.
namespace Ellavan.ADA.Workflow.NativeChangeProviders
{
    public static class AdChangeProvider
    {
        // The Exchange audited system's (015 ExchangeSettings), which 015's work item factory passes:
        // SnapshotChangeProviderBuilder gives it the licensed mailbox counter.
        public const string AuditSystemId = "FD9992AF-65F1-4A23-85FF-B5916C250A23";
    }
}

// The MMC subsystems the reporting status loader also reports on, by the qualified names of their
// types (AdSubtasksStatusLoaderFactory).
namespace Ellavan.ADA.Data.ReportPaths
{
    public static class ReportPathManager
    {
        public const string QualifiedName = "Ellavan.ADA.Data.ReportPaths.ReportPathManager";
    }
}

namespace Ellavan.Auditing.Reporting.Reports
{
    public static class ReportManager
    {
        public const string QualifiedName = "Ellavan.Auditing.Reporting.Reports.ReportManager";
    }
}

namespace Ellavan.ADA.Reporting
{
    public static class ReportingWriter
    {
        public const string QualifiedName = "Ellavan.ADA.Reporting.ReportingWriter";
    }
}

namespace Ellavan.ADA.Workflow.Upgrade
{
    /// <summary>The time offset file kept beside the AAL files (ShortTermMigration moves it).</summary>
    internal static class TimeOffsetManager
    {
        public const string Filename = "Filename";
    }

    /// <summary>The extension of a container's buffer files in the old archive (ShortTermNewNamesMigration).</summary>
    internal static class ExtentionMetaData
    {
        public static string GetFBufferFileExtention(System.Guid containerItemId)
        {
            return "GetFBufferFileExtention";
        }
    }

    /// <summary>
    /// The auditing folder names ShortTermMigration moves: two are the ones 011's UntranslatableRes
    /// holds; the report cache's is hidden.
    /// </summary>
    internal static class UntranslatableRes_Auditing
    {
        public static string RealTimeDirectoryName => Ellavan.ADA.Common.Resources.UntranslatableRes.RealTimeDirectoryName;
        public static string AuditArchiveDirectoryName => Ellavan.ADA.Common.Resources.UntranslatableRes.AuditArchiveDirectoryName;
        public const string ReportCacheDirectoryName = "ReportCacheDirectoryName";
    }
}
