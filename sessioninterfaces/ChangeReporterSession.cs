// Part of sessioninterfaces, missing from the tree and written from its callers, the change-reporter
// providers (090): a provider's collection runs (sessions), the list of them and the runner that
// builds a report comparing two runs. Only the members the providers call.
using System;
using System.Collections.Generic;

namespace sessioninterfaces
{
    /// <summary>
    /// The change reporters. One provider may stand under several names; the numbers are the ones of
    /// 011 Ellavan.ADA.Common.eSessionProvider (espECR = 30).
    /// </summary>
    public enum eSessionProvider
    {
        undefined = 0,
        // The AD change-reporter provider (027), as 011's espADCR.
        ADCR = 10,
        AD = ADCR,
        GPO = 20,
        EXCR = 30,
        Exchange = EXCR,
        // Event Log Manager (004): its sessions (70, as 011's espEventManager), and how its session
        // list is opened: kept in files, and allowed to add and update sessions.
        RUN_REPORT_PARAMETERS_EVENT_MANAGER = 70,
        // The ELM change-reporter provider (089): its sessions, and its session list kept with its states.
        ELM = RUN_REPORT_PARAMETERS_EVENT_MANAGER,
        // The VMware VI3 change-reporter provider (164), as 011's espVMI3.
        VMI3 = 90,
        // The file-server change-reporter provider (092), as 011's espFSCR; its files name it four ways.
        // The password expiration notifier (137), as 011's espPen; its files name it three ways.
        PEN_Provider = 80,
        PasswordExpirationsProvider = PEN_Provider,
        PENInventoryDB = PEN_Provider,
        // The Windows Server change-reporter provider (139), as 011's espSCM.
        EllaVanAuditor = 100,
        FS = 40,
        FileSystem = FS,
        FSChReporter = FS,
        Provider_FileSystem = FS,
        StatesSessionProvider = 0x8000,
        PROVIDER_FILES = 0x1000,
        // The SQL Server change-reporter provider (155), as 011's espSQLCR; and the repository kind its
        // session list is opened with (its sessions kept in files).
        SQL = 60,
        LocalFile = PROVIDER_FILES,
        spcAdd = 0x2000,
        spcUpdate = 0x4000
    }

    public enum SessionStatus
    {
        Success,
        Warning,
        Error,
        CriticalError,
        // The states of the Event Log Manager's (004) sessions.
        sipNormal,
        sipWarning,
        sipError,
        sipRunFail,
        // The states of the ELM provider's (089) sessions.
        Warnings,
        Errors,
        Fatal,
        // The states of the file-server provider's (092) sessions.
        Completed,
        Aborted,
        Unfinished,
        Failed,
        // A run still going (137's session page).
        InProgress,
        // The states of the Windows Server provider's (139) sessions.
        CompletedWithWarnings,
        CompletedWithErrors
    }

    public interface IChangeReporterSession
    {
        string Name { get; }
        DateTime DateTimeGenerated { get; }
        SessionStatus Status { get; }
        string ErrorText { get; }
        string ManagedObjectType { get; }
        eSessionProvider Provider { get; }
        /// <summary>What the provider keeps with the run (092, 139: its computers, an IComputerList).</summary>
        object ProviderInnerObject { get; }
        /// <summary>What the run did, in words (137's session page); null where the provider keeps none.</summary>
        string Description { get; }
    }

    public interface IChangeReporterSessionProvider
    {
        List<IChangeReporterSession> Sessions { get; }
        void Initialize(string storageDataPath, string managedObjectName, eSessionProvider provider);
        void DeleteSession(string storageDataPath, string managedObjectName, IChangeReporterSession session);
    }

    public enum SessionReportRunnerStatus
    {
        NotStarted,
        Running,
        Success,
        Failed,
        CriticalError,
        // The states the file-server provider's (092) pages read.
        Created,
        Finished,
        FinishedWithError,
        // A report that stopped with an error before it was finished (155's quick report).
        NotFinishedWithError,
        Completed,
        Error,
        // A report the user stopped (139's session page).
        Aborted,
        // 027's name of a report being made.
        InProcess = Running
    }

    public interface IChangeReporterSessionReportRunner
    {
        SessionReportRunnerStatus Status { get; }
        string errorText { get; }
        void Initialize(IChangeReporterSession previousSession, IChangeReporterSession session, string reportFilePath, DateTime from, DateTime to, object scope);
        void Run();
        void Stop();
    }

    /// <summary>What a provider tells the console about its product, licence and database.</summary>
    public interface IChangeReporterProviderLicInfo
    {
        string[] ProductCodes { get; }
        string ProductName { get; }
        string ProductCode { get; }
        int DBversion { get; }
        string DBScriptName { get; }
        int DB_productCode { get; }
        object ExternalValue { get; }
    }
}
