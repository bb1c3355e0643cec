/*
 * Drives a settings page that chooses which saved policy snapshots are loaded into the reporting
 * database. On load or reset, snapshot times found on disk are split into those already stored as
 * database sessions and those not yet imported, and the control's lists are filled from both sets.
 * On apply, the initial and current imported lists are captured as strings. A background worker
 * then deletes deselected sessions and imports newly selected snapshots, while a modal waiting
 * form shows progress. When the worker finishes, the form closes and either the control is rebuilt
 * or the error is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EllaVan.SnapInLib;
using System.ComponentModel;
using EllaVan.ChangeReporterConfigurator;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.IO;
using ADCRLib.DBReportingGPO;
using ADCRLib;
using ADCRLib.ConfigFileEngine;
using sessioninterfaces;
using EllaVanLib;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.GPChangeReporterProvider
{
    public class SessionImporterController
    {
        #region Private Fields
        /// <summary>
        /// Modal progress window, created on each apply, updated by ProgressChanged and closed by
        /// RunWorkerCompleted.
        /// </summary>
        private WaitingForm objForm;
        private BackgroundWorker sessionImporterBackgroundWorker;
        private IChangeReporterProviderClientProxy m_clientProxy;

        /// <summary>
        /// Holds the control's initial imported list as strings, taken by SaveConfiguration before
        /// the worker starts. Find_Sessions treats it as the old state.
        /// </summary>
        private List<string> m_OldAvailableSessions = new List<string>();
        /// <summary>
        /// Holds the current imported item texts at apply time. Find_Sessions treats it as the new
        /// state, and the worker reads it on its own thread.
        /// </summary>
        private List<string> m_OldImportedSessions = new List<string>();
        #endregion

        #region Constructor
        public SessionImporterController(IChangeReporterProviderClientProxy clientProxy)
        {
            m_clientProxy = clientProxy;

            // A single worker is reused for every apply; BackgroundWorker.RunWorkerAsync throws
            // InvalidOperationException if it is called while the worker is still busy.
            sessionImporterBackgroundWorker = new BackgroundWorker();
            sessionImporterBackgroundWorker.WorkerReportsProgress = true;
            sessionImporterBackgroundWorker.DoWork += new DoWorkEventHandler(DoWork);
            sessionImporterBackgroundWorker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                objForm.DescriptionText = e.UserState.ToString();
            };
            sessionImporterBackgroundWorker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                // Closes the waiting form only if it exists and is still shown.
                if (objForm != null && objForm.Visible)
                    objForm.Close();


                // An exception from DoWork arrives here as e.Error and is shown and traced, and
                // the control is not rebuilt. On success, the control passed back as e.Result is
                // rebuilt from the disk and database state the worker just changed.
                if (e.Error != null)
                {
                    MessageBox.Show(sender as UserControl, String.Format(ProviderResources.RESET_BUTTON_ERROR_STRING, e.Error.Message), (m_clientProxy as ProviderReference).ProviderDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Trace.TraceError(ProviderResources.RESET_BUTTON_ERROR_STRING, e.ToString());
                }
                else
                    InitializeSessionImporterUserControl(e.Result as SessionImporterUserControl);
            };
        }

        private void SaveConfiguration(SessionImporterUserControl GPOSessionImporterUserControl)
        {
            // Both lists are cleared first so entries from a previous apply do not enter this
            // diff.
            m_OldAvailableSessions.Clear();
            m_OldImportedSessions.Clear();

            foreach (object item in GPOSessionImporterUserControl.InitialImportedSessions)
                m_OldAvailableSessions.Add(item.ToString());

            foreach (ListViewItem item in GPOSessionImporterUserControl.ImportedSessions)
                m_OldImportedSessions.Add(item.Text);

            // The worker starts before the dialog opens. ShowDialog then blocks this thread until
            // RunWorkerCompleted closes the form.
            sessionImporterBackgroundWorker.RunWorkerAsync(GPOSessionImporterUserControl);

            objForm = new WaitingForm();
            objForm.ShowDialog(GPOSessionImporterUserControl);
        }

        private void Reset(SessionImporterUserControl GPOSessionImporterUserControl)
        {
            // Drops unsaved list edits by rebuilding the control from what is on disk and in the
            // database.
            InitializeSessionImporterUserControl(GPOSessionImporterUserControl);
        }

        #endregion

        #region Private And Protected Methods

        private string Type
        {
            get { return (m_clientProxy as ProviderReference).ProviderLicInfo.ProductCode; }
        }

        private string ConnectString
        {
            get
            {
                // The product code and the managed object name are combined into the path handed
                // to GetDBConnectString.
                string path = Path.Combine(Type, m_clientProxy.ManagedObjectName);
                return DB_Utils.GetDBConnectString(ProviderResources.DB_Name, path);
            }
        }

        private string DomainName
        {
            get { return Shared_Methods.ConvertEncodedManObjNameToNormal(m_clientProxy.ManagedObjectName); }
        }

        private string SnapshotPath
        {
            get
            {
                string dbStoragePath = (m_clientProxy.ChangeReporterConfigurator as ChangeReporterConfigurator.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
                // Snapshot root folder; DoWork and InitializeSessionImporterUserControl look
                // inside a per-domain subfolder under it.
                return Path.Combine(dbStoragePath, ProviderResources.GPCR_MAIN_CONFIG_DIR);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It deletes removed sessions first, then loads task info, then
        /// imports each added snapshot. The two list fields must be filled before the worker starts
        /// and must stay unchanged while it runs.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            SessionImporterUserControl GPOSessionImporterUserControl = e.Argument as SessionImporterUserControl;
            List<DateTime> dtAddedSessions = new List<DateTime>();
            List<DateTime> dtRemovedSessions = new List<DateTime>();

            // The initial list is passed as the old list and the current list as the new one, so
            // removed means deselected and added means newly selected.
            Find_Sessions(m_OldAvailableSessions, m_OldImportedSessions, dtRemovedSessions, dtAddedSessions);

            BulkCopyManagerGPO manager = new BulkCopyManagerGPO(ConnectString, DomainName, false);

            // Counts progress so that three removals read 1 of 3, 2 of 3 and 3 of 3. The
            // percentage is always 0 because only the text is shown.
            int i = 1;
            foreach (DateTime removedSession in dtRemovedSessions)
            {
                sessionImporterBackgroundWorker.ReportProgress(0, string.Format(ProviderResources.SESSIONS_DELETING_PROGRESS_TEMPATE, (i++), dtRemovedSessions.Count));
                // List times are local, so each is converted to UTC to identify the stored
                // session.
                sessioninterfaces.SRSConfigurationReporting.ConfRepSession removedSessionData = new sessioninterfaces.SRSConfigurationReporting.ConfRepSession(removedSession.ToUniversalTime());

                manager.DeleteSession(removedSessionData, (int)DBTypeSession.gpoDbType);
            }

            CTaskInfo taskInfo = new CTaskInfo();
            try
            {
                TaskInfoXMLManager GPOTaskInfo = new TaskInfoXMLManager();
                // A load failure ends the whole run with a wrapped exception after the deletions
                // above have already been made.
                GPOTaskInfo.LoadTaskInfo(Shared_Methods.ConvertEncodedManObjNameToNormal(m_clientProxy.ManagedObjectName), ref taskInfo);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ProviderResources.GPO_INFO_LOADING_FAILED_STRING, ex.ToString());
                throw new Exception(String.Format(ProviderResources.GPO_INFO_LOADING_FAILED_STRING, ex.Message));
            }
            // If the task info has no domain name, the managed object's domain is used instead.
            if (String.IsNullOrEmpty(taskInfo.strDomainName))
            {
                Trace.TraceError(ProviderResources.FAILED_TO_FIND_USER_NAME_STRING);
                taskInfo.strDomainName = this.DomainName;
            }
            SnapshotProcessorGPO snapshotProcessor = new SnapshotProcessorGPO(taskInfo, manager);

            int j = 1;
            foreach (DateTime item in dtAddedSessions)
            {
                // Each snapshot has its own try block, so one failed import does not stop the
                // remaining ones.
                try
                {
                    sessionImporterBackgroundWorker.ReportProgress(0, string.Format(ProviderResources.SESSIONS_ADDING_PROGRESS_TEMPATE, (j++), dtAddedSessions.Count));

                    // The snapshot file is named from the UTC time and looked up under
                    // SnapshotPath\DomainName.
                    string snapshotName = GPSnap_Shared.ConstructFileName(item.ToUniversalTime());
                    snapshotName = Path.Combine(Path.Combine(SnapshotPath, DomainName), snapshotName);
                    // The storing session is initialized again before every snapshot.
                    manager.InitializeDatabaseStoringSession();
                    snapshotProcessor.SnapshotToDatabase(snapshotName);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ProviderResources.SAVE_SESSION_TO_DB_FAILED_STRING, ex.Message, ex.StackTrace, item.ToUniversalTime());
                    sessioninterfaces.SRSConfigurationReporting.ConfRepSession addedSessionData = new sessioninterfaces.SRSConfigurationReporting.ConfRepSession(item.ToUniversalTime());
                    // Deletes whatever was stored for that time so no part of the failed session
                    // stays in the database, and the loop goes on with the next snapshot.
                    manager.DeleteSession(addedSessionData, (int)DBTypeSession.gpoDbType);
                }
            }

            // Hands the control to RunWorkerCompleted so it can be rebuilt.
            e.Result = GPOSessionImporterUserControl;
        }

        /// <summary>
        /// Computes the set difference in both directions by string equality, then parses each
        /// result with DateTime.Parse in the current culture. Example: old {A, B} and new {B, C}
        /// give removed {A} and added {C}, and equal lists give nothing. Any item that is not a
        /// string throws InvalidCastException in the foreach, and any unparseable text throws
        /// FormatException.
        /// </summary>
        private void Find_Sessions(System.Collections.IList oldList, System.Collections.IList newList, List<DateTime> dtRemovedSessions, List<DateTime> dtAddedSessions)
        {
            foreach (string item in oldList)
            {
                if (!newList.Contains(item))
                    dtRemovedSessions.Add(DateTime.Parse(item));
            }

            foreach (string item in newList)
            {
                if (!oldList.Contains(item))
                    dtAddedSessions.Add(DateTime.Parse(item));
            }
        }

        #endregion

        #region ProviderControllerBase's Members
        /// <summary>
        /// Creates a control bound to this controller and wires its events: Apply, Reset, the
        /// import checkbox and Load.
        /// </summary>
        public virtual SessionImporterUserControl GetSessionImporterUserControl()
        {
            SessionImporterUserControl control = new SessionImporterUserControl();
            control.Controller = this;
            #region Subscribing to User Control Event
            control.ApplyButtonClicked += delegate(object sender, EventArgs e)
            {
                try
                {
                    // Errors thrown before the worker starts are shown here. Errors thrown inside
                    // the worker are reported by RunWorkerCompleted.
                    SaveConfiguration(sender as SessionImporterUserControl);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(sender as UserControl, String.Format(ProviderResources.FAILED_TO_APPLY_SESSION_IMPORT_SETTINGS_STRING, ex.Message), (m_clientProxy as ProviderReference).ProviderDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Trace.TraceError(ProviderResources.FAILED_TO_APPLY_SESSION_IMPORT_SETTINGS_STRING, ex.ToString());
                }
            };

            control.ResetButtonClicked += delegate(object sender, EventArgs e)
            {
                try
                {
                    Reset(sender as SessionImporterUserControl);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(sender as UserControl, String.Format(ProviderResources.RESET_BUTTON_ERROR_STRING, ex.Message), (m_clientProxy as ProviderReference).ProviderDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Trace.TraceError(ProviderResources.RESET_BUTTON_ERROR_STRING, ex.ToString());
                }
            };
            control.SessionImportEnabledCheckedChanged += delegate(object sender, EventArgs e)
            {
                try
                {
                    SessionImporterUserControl cntrl = sender as SessionImporterUserControl;
                    // Pushes the checkbox state to the importer interface. Failures are only
                    // traced, with no message shown.
                    if (null != cntrl && null != m_clientProxy)
                        (m_clientProxy as ProviderReference).SupportedInterface<IChangeReporterSession2DBImporter>().SetSessionImportState(m_clientProxy, cntrl.SessionImportEnabled);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ProviderResources.DB_IMPORTER_ENABLE_FAILED_STRING, ex.Message);
                }
            };
            control.Load += delegate(object sender, EventArgs e)
            {
                // Fills the lists each time the control loads.
                InitializeSessionImporterUserControl(sender as SessionImporterUserControl);
            };
            #endregion
            return control;
        }

        /// <summary>
        /// Splits the disk snapshot times by whether the database already has a session at exactly
        /// that time. Example: snapshots {t1, t2, t3} with sessions {t2} give Available {t1, t3}
        /// and Imported {t2}. The Initial lists receive the same items so that a later apply can
        /// diff against them.
        /// </summary>
        protected virtual void InitializeSessionImporterUserControl(SessionImporterUserControl control)
        {
            try
            {
                // Throws on any database problem, which skips the filling below and goes straight
                // to the catch.
                CheckDBConfig();

                control.SessionImportEnabled = (m_clientProxy as ProviderReference).SupportedInterface<IChangeReporterSession2DBImporter>().GetDatabaseImportFeatureState(m_clientProxy);
                List<DateTime> allSnapshotsTime = new List<DateTime>();

                allSnapshotsTime = GPSnap_Shared.GetAvailableSnapshotsToLocalTime(SnapshotPath, DomainName);

                sessioninterfaces.SRSConfigurationReporting.ConfRepGeneralWorkflow dbManager = new sessioninterfaces.SRSConfigurationReporting.ConfRepGeneralWorkflow(ConnectString, DomainName);

                List<DateTime> allSessionsTime = dbManager.GetAvailableSessionsDateTime((int)DBTypeSession.gpoDbType);
                List<DateTime> loadedSnapshotsTime = new List<DateTime>();
            
                foreach (DateTime item in allSnapshotsTime)
                {
                    if (allSessionsTime.Contains(item))
                        loadedSnapshotsTime.Add(item);
                }

                foreach (DateTime item in loadedSnapshotsTime)
                    allSnapshotsTime.Remove(item);

                ArrayList allTime = new ArrayList(allSnapshotsTime);
                ArrayList loadedTime = new ArrayList(loadedSnapshotsTime);
                // All four lists are cleared before refilling, so rebuilding after an apply or
                // reset does not duplicate entries.
                control.AvailableSessions.Clear();
                control.InitialAvailableSessions.Clear();
                control.ImportedSessions.Clear();
                control.InitialImportedSessions.Clear();
                foreach (object item in allTime)
                {
                    control.AvailableSessions.Add(item);
                    control.InitialAvailableSessions.Add(item);
                }

                foreach (object item in loadedTime)
                {
                    control.ImportedSessions.Add(item);
                    control.InitialImportedSessions.Add(item);
                }

                control.SetIcons();
            }
            catch (Exception ex)
            {
                // On failure, a message is shown and the lists stay as far as they were filled.
                MessageBox.Show(control, String.Format(ProviderResources.SESSION_IMPO_INITIAL_ERROR_STRING, ex.Message), (m_clientProxy as ProviderReference).ProviderDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Verify that the SQL Server settings are not empty and the SQL Server specified is accessible
        /// </summary>
        /// <param name="server">SQL Server instance name</param>
        /// <param name="user">SQL Server user (can be null if integrated security is enabled)</param>
        /// <param name="password">SQL Server password (can be null if integrated security is enabled)</param>
        /// <param name="isIntegrated">SQL Server integrated Security type (if true user and password params can be null)</param>
        /// <returns>Returns true if the connection to the SQL Server succeeds</returns>
        private bool CheckConnectSQLServerWithExpectionIfFailed(string server, string user, string password, bool isIntegrated)
        {
            // Returns true or throws; it never returns false.
            if (!ConnectSQLServerCheckNotNull(server, user, password, isIntegrated))
                throw new Exception(ProviderResources.INCORRECT_SQL_SETTINGS_MS);

            DB_Utils.ConnectSQLServer(server, isIntegrated, user, password);
            return true;
        }

        /// <summary>
        /// Verify that the parameters SQLServer isn't null and user and password that won't be null only if integrated security is disabled
        /// </summary>
        /// <param name="server">SQL Server instance name</param>
        /// <param name="user">SQL Server user (can be null if integrated security is enabled)</param>
        /// <param name="password">SQL Server password (can be null if integrated security is enabled)</param>
        /// <param name="isIntegrated">SQL Server integrated Security type (if true user and password params can be null)</param>
        /// <returns>Returns false if the parameters SQLServer aren't valid</returns>
        private bool ConnectSQLServerCheckNotNull(string server, string user, string password, bool isIntegrated)
        {
            // An empty server gives false. With integrated security the result is true whatever
            // the credentials are. Otherwise both user and password must be non-empty.
            if (!String.IsNullOrEmpty(server))
            {
                if (isIntegrated)
                    return true;
                else
                    return !String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(password);
            }
            else
                return false;
        }

        /// <summary>
        /// Checks settings and connectivity, then that the database exists, then version
        /// compatibility, then the per-object database check. Any failure throws, so the method
        /// only ever returns true.
        /// </summary>
        private bool CheckDBConfig()
        {
            SQLReportingSettings dbConfig = (m_clientProxy as ProviderReference).SQLReportingSettings;
            CheckConnectSQLServerWithExpectionIfFailed(dbConfig.SQLServer, dbConfig.User, dbConfig.Password, dbConfig.IsIntegratedSecurityEnabled);
            bool retVal = DB_Utils.DatabaseExists(dbConfig.SQLServer, dbConfig.DataBase, dbConfig.IsIntegratedSecurityEnabled, dbConfig.User, dbConfig.Password);
            if (!retVal)
                throw new Exception(string.Format(ProviderResources.DB_OPERSTION_WARNING_STR, dbConfig.DataBase, dbConfig.SQLServer));
            if (!DB_Utils.CheckDBVersionBeforeSaveProductChanges((m_clientProxy as ProviderReference).ProviderLicInfo.DB_productCode,
                                                                     (m_clientProxy as ProviderReference).ProviderLicInfo.ProductCode, 
                                                                     dbConfig.SQLServer, dbConfig.DataBase, dbConfig.User, dbConfig.Password, dbConfig.IsIntegratedSecurityEnabled))
            {
                throw new Exception(DB_Utils.UncompatibleDB);
            }

            // The identifier is product name and managed object name joined by an underscore, for
            // example product X with object Y gives "X_Y".
            string managedObjectId = string.Format("{0}_{1}", (m_clientProxy as ProviderReference).ProviderLicInfo.ProductName, m_clientProxy.ManagedObjectName);
            DBSaver dbSaver = new DBSaver();
            dbSaver.CheckDatabase((m_clientProxy as ProviderReference).ProviderLicInfo.DB_productCode, managedObjectId, (m_clientProxy as ProviderReference).ManagedObjectDisplayName);
            return true;
            
        }
        #endregion
    }
}
