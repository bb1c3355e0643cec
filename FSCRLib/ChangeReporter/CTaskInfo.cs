// Part of FSCRLib, missing from the tree and written from its callers (092 file-server change-reporter
// provider: FSConfiguration, AdvancedDialog, FSUserControl, ProviderWizardPage): how the engine
// processes the audited file servers' events, and the form of the e-mailed reports. The callers name
// the values differently from file to file; which names mean the same value can't be told from them,
// so each name stands as its own value, save HTM/CSV, which the same menus set as AttachmentAsHTML/AttachmentAsCSV.
namespace FSCRLib
{
    public class CTaskInfo
    {
        public enum ProcessingMode
        {
            onLogEntry,
            PM_ASYNCHRONOUS,
            PM_SYNCHRONOUS,
            pmInstantaneous,
            pmContinuous,
            AsSystem
        }
    }

    public enum EmailReportDisposition
    {
        Multiple,
        ERD_regular,
        ERD_ETLReport,
        dsDraft,
        dsExtended,
        // The report file's form (the quick report and session pages' HTML and CSV menus).
        AttachmentAsHTML,
        HTM = AttachmentAsHTML,
        AttachmentAsCSV,
        CSV = AttachmentAsCSV
    }
}
