/*
 * Drives a session import tab: it fills a session importer control with snapshots found on disk
 * and sessions already in the database, and turns the user's edits into database deletions and
 * snapshot imports. GetSessionImporterUserControl builds the control and wires its Load, Apply,
 * Reset and checkbox events back to this controller. On Apply, the control's lists are copied into
 * two string fields. A BackgroundWorker then deletes the removed sessions and imports the added
 * ones while a modal waiting form shows progress. When the worker completes, both lists are
 * reloaded from disk and database. The worker and the importingControl field are shared across
 * imports.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

using EllaVan.SnapInLib;
using sessioninterfaces;
using EllaVan.ChangeReporterProviderInterfaces;
using ADCRLib;
using ADCRLib.DBReporting;
using ADCRLib.DBReportingGPO;
using ADCRLib.ConfigFileEngine;
using EllaVanLib;
using EllaVan.ChangeReporterConfigurator;
using sessioninterfaces.SRSConfigurationReporting;

namespace EllaVan.ADChangeReporterProvider
{
	public class SessionImporterController
	{
		/// <summary>
		/// Created anew for each import, after the worker has started; progress text and the final
		/// close both go through this field.
		/// </summary>
		WaitingForm wf = null;
		BackgroundWorker bgWorker = null;
		/// <summary>
		/// Held as the concrete ProviderReference, so the constructor's cast throws
		/// InvalidCastException for any other proxy type.
		/// </summary>
		ProviderReference clientProxy = null;
		SessionImporterUserControl importingControl = null;
		/// <summary>
		/// Text of the Imported list as it stood at the last load; it is compared with the current
		/// list to find the sessions to delete.
		/// </summary>
		List<string> recordedUserSelectionImported = new List<string>();
		/// <summary>
		/// Holds the Imported list as the user left it (control.ImportedSessions), which is the
		/// target state of the import.
		/// </summary>
		List<string> recordedUserSelectionAvailable = new List<string>();

		public SessionImporterController(IChangeReporterProviderClientProxy clientProxy)
		{	
			this.clientProxy = (ProviderReference)clientProxy;	
			// WorkerReportsProgress must be set, or ReportProgress in DoWork throws
			// InvalidOperationException.
			bgWorker = new BackgroundWorker();
			bgWorker.WorkerReportsProgress = true;
			bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
			bgWorker.ProgressChanged += new ProgressChangedEventHandler(bgWorker_ProgressChanged);
			bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
		}

		/// <summary>
		/// Both lists are cleared first, so a second import never mixes in entries from an earlier
		/// run.
		/// </summary>
		void RecordListViewItems( SessionImporterUserControl control )
		{
			recordedUserSelectionAvailable.Clear();
			recordedUserSelectionImported.Clear();
			foreach ( object item in control.InitialImportedSessions )
			{
				recordedUserSelectionImported.Add( item.ToString() );
			}
			foreach ( ListViewItem item in control.ImportedSessions )
			{
				recordedUserSelectionAvailable.Add( item.Text );
			}
		}

		/// <summary>
		/// This method implements import data. 
		/// Algorithm of import:
		/// 1) Set user-generated list of Snapshots to be imported to db;
		/// 2) Call snapshot processing functions and call them one by one for every Snapshot from the list;
		/// Algorithm of deletion of snapshots from the database
		/// 1) Set user-generated list of Snapshots to be deleted from db;
		/// 2) Call snapshot deletion functions and call them one by one for every Snapshot from the list;
		/// </summary>
		void ImportData(SessionImporterUserControl control)
		{
			// The lists are copied to strings on the UI thread before the worker starts, so DoWork
			// reads only these fields and not the control's collections.
			RecordListViewItems( control );
			importingControl = control;

			bgWorker.RunWorkerAsync(control);
			// ShowDialog blocks until RunWorkerCompleted closes the form; the worker's progress
			// and completion events still arrive while the modal loop pumps messages.
			wf = new WaitingForm();
			wf.ShowDialog( control );
		}

		void Apply(SessionImporterUserControl control)
		{
			InitializeSessionImporterUserControl(control);
		}

		string GetConnectString(ProviderReference clientProxy)
		{
			// The database path combines the product code with the raw, still-encoded managed
			// object name, not the converted server name.
			string path = Path.Combine(GetProductCode( clientProxy ), clientProxy.ManagedObjectName);
			return DB_Utils.GetDBConnectString( ((ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.LicInfo.TrialPeriodFlag, path );
		}

		string GetProductCode(ProviderReference clientProxy)
		{
			return clientProxy.ProviderLicInfo.ProductCode;
		}

		string GetServerProperName(IChangeReporterProviderClientProxy clientProxy)
		{
			IChangeReporterProviderClientProxy pr = clientProxy;
			return Shared_Methods.ConvertEncodedManObjNameToNormal(pr.ManagedObjectName);
		}

		string GetStoreDataPath(ProviderReference clientProxy)
		{
			string storeDataPath = ((ChangeReporterConfigurator.ChangeReporterConfigurator)clientProxy.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
			// Snapshots sit under this folder in one subfolder per server, named by
			// GetServerProperName (see the import loop).
			return Path.Combine( storeDataPath, EllaVan.ChangeReporterConfigurator.ZipFolders.Snapshots);
		}
		private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
		{			
			SessionImporterUserControl control = e.Argument as SessionImporterUserControl;

			List<DateTime> archSess = new List<DateTime>();
			List<DateTime> restoredSess = new List<DateTime>();

			// The archSess list receives the deletions and restoredSess receives the imports,
			// because of the parameter order in GetDTForArchivedSessions.
			GetDTForArchivedSessions( recordedUserSelectionAvailable,
				recordedUserSelectionImported, archSess, restoredSess);

			// Opening DBReporting interface of ADCR Provider according to
			// command line specified action on assigned old session databases

			BulkCopyManager reporting = new BulkCopyManager(GetConnectString(clientProxy), GetServerProperName(clientProxy), false);

			// The counter numbers progress messages; with three deletions the messages read 1 of
			// 3, 2 of 3, 3 of 3.
			int i = 1;
			// Removing required sessions
			foreach(DateTime item in archSess)
			{
				bgWorker.ReportProgress(0, String.Format("Deleting session {0} of {1} ...", i++, archSess.Count));

				// The list times are local; the parsed DateTime has unspecified kind, which
				// ToUniversalTime treats as local before the session is looked up in UTC.
				ConfRepSession toDel = new ConfRepSession(item.ToUniversalTime());
				reporting.DeleteSession(toDel, 1);
			}

			CTaskInfo sessTaskInfo = new CTaskInfo();
			// Deletions above are already done when this read runs, so a failure here leaves them
			// in place and stops all imports; the rethrown exception reaches RunWorkerCompleted as
			// e.Error.
			try
			{
				TaskInfoXMLManager tm = new TaskInfoXMLManager();
				tm.LoadTaskInfo( GetServerProperName(clientProxy), ref sessTaskInfo );
			}
			catch(Exception ex)
			{
				Trace.TraceError("Can't read data from task info file. Details: {0}", ex.ToString());
				throw new Exception(string.Format( "Can't read data from task info file. Details: {0}", ex.Message));
			}
			// An empty domain name falls back to the converted managed object name, so the
			// processor always gets a name.
			if (String.IsNullOrEmpty(sessTaskInfo.strDomainName))
			{
				Trace.TraceError("Can't read MON Server proper name from Task Info, it is left null or empty.");
				sessTaskInfo.strDomainName = GetServerProperName(clientProxy);
			}

			SnapshotProcessor snapReport = new SnapshotProcessor( sessTaskInfo, reporting);

			int j = 1;
			// Importing required sessions
			foreach (DateTime item in restoredSess)
			{
				try
				{
					bgWorker.ReportProgress(0, String.Format("Importing session {0} of {1} ...", j++, restoredSess.Count));
					// The file path is StoreDataPath, then the snapshots folder, then the server
					// name, then the file name built from the UTC time.
					string internalStoragePath = ADSnapshot.ConstructFileName(item.ToUniversalTime());
					internalStoragePath = Path.Combine(Path.Combine(GetStoreDataPath(clientProxy), GetServerProperName(clientProxy)), internalStoragePath);

					// The database session is initialized again before each snapshot, so every
					// import starts its own session.
					reporting.InitializeDatabaseStoringSession();

					snapReport.SnapshotToDatabase(internalStoragePath);
				}
				catch ( Exception ex )
				{
					Trace.TraceError("Error while trying to import snapshot {0}. Stack trace: {1}. Time of the snapshot: {2}",
						ex.Message, ex.StackTrace, item.ToUniversalTime() );
					// A failed snapshot's session is deleted by its time, so partial data is
					// removed. The loop then moves on to the next snapshot.
					ConfRepSession toDel = new ConfRepSession(item.ToUniversalTime());
					reporting.DeleteSession(toDel, 1);
				}
			}

			// The result is set but not read; the completion handler uses importingControl
			// instead.
			e.Result = control;
		}

		void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Only the message text is shown; every report passes 0 as the percentage.
			wf.DescriptionText = e.UserState.ToString(); 
		}


		void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Closing the form ends the ShowDialog call in ImportData.
			if (wf != null && wf.Visible)
                wf.Close();

			if (e.Error != null)
			{
				MessageBox.Show( sender as UserControl, String.Format( @"An error occurred while trying to import data. Error details: {0}",
					e.Error.Message ),
					clientProxy.ProviderDisplayName, 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error );
				Trace.TraceError(@"An error occurred while trying to import data. Error details: {0}",
					e.Error.ToString() );
			}
			// Both lists are reloaded even after an error, so the tab shows what was actually
			// stored; e.Result would throw after an error, so the control comes from the field.
			InitializeSessionImporterUserControl(importingControl);
		}

		/// <summary>
		/// Retrieves sessions in format of ADCR internal DateTime format from Available and Imported list boxes 
		/// data and generates list for restoring new sessions and list for deleting extra sessions.
		/// </summary>
		/// <param name="listBoxSessionsAvail">Data of Avail session list</param>
		/// <param name="listBoxSessionsImprt">Data of Imported session list</param>
		/// <param name="sessionsToRestoreDate">List to add sessions to restore</param>
		/// <param name="sessionsToDeleteDate">List to add sessions to delete</param>
		void GetDTForArchivedSessions(IList<string> listBoxSessionsAvail, IList<string> listBoxSessionsImprt, 
			List<DateTime> sessionsToDeleteDate, List<DateTime> sessionsToRestoreDate)
		{
			// Comparison is by exact text. For example, an initial list {A, B} and a current list
			// {B, C} give a deletion of A and an import of C; B is untouched. Each string must
			// parse with DateTime.Parse.
			foreach(string item in listBoxSessionsImprt)
			{
				if (!listBoxSessionsAvail.Contains(item))
						sessionsToDeleteDate.Add(DateTime.Parse(item));
			}

			foreach(string item in listBoxSessionsAvail)
			{
				if (!listBoxSessionsImprt.Contains(item))
						sessionsToRestoreDate.Add(DateTime.Parse(item));
			}
		}

		/// <summary>
		/// Each call builds a new control bound to this controller. Its Load event fills the lists,
		/// so the control is populated once it is first shown.
		/// </summary>
		public virtual EllaVan.SnapInLib.SessionImporterUserControl GetSessionImporterUserControl()
		{
			SessionImporterUserControl importerControl = new SessionImporterUserControl();
			importerControl.Controller = this;
			importerControl.ApplyButtonClicked += new EventHandler(Control_ApplyButtonClicked);
			// Reset discards the user's unsaved moves by reloading both lists from disk and
			// database.
			importerControl.ResetButtonClicked += delegate(object sender, EventArgs e)
			{
				try
				{
					Apply(sender as SessionImporterUserControl);
				}
				catch(Exception ex)
				{
					MessageBox.Show( sender as UserControl, String.Format( @"An error occurred while trying to apply settings. Error details: {0}",
						ex.Message ),
						clientProxy.ProviderDisplayName,
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					Trace.TraceError(@"An error occurred while trying to apply settings. Error details: {0}", ex.ToString() );
				}
			};
			// Both the incremental-update setting and the import state follow the checkbox.
			// Failures are only traced, so the user sees no error and the checkbox keeps its new
			// value.
			importerControl.SessionImportEnabledCheckedChanged += delegate(object sender, EventArgs e)
			{
				try
				{
					SessionImporterUserControl control = sender as SessionImporterUserControl;

					// Setting incremental data usage according to External Control
					if (control != null && clientProxy != null)
					{
						clientProxy.SupportedInterface<IChangeReporterSession2DBImporter>().SetSessionIncrementalUpdate(clientProxy, control.SessionImportEnabled);

						// Setting feature state
						clientProxy.SupportedInterface<IChangeReporterSession2DBImporter>().SetSessionImportState(clientProxy, control.SessionImportEnabled);
					}
				}
				catch(Exception ex)
				{
					Trace.TraceError("Failed to save import state changes. Details: {0}",ex.Message);
				}
			};

			importerControl.Load += delegate(object sender, EventArgs e)
			{
				InitializeSessionImporterUserControl( sender as SessionImporterUserControl );
			};

			return importerControl;
		}

		/// <summary>
		/// ProvideDatabaseAccess runs first, so an unreachable or incompatible database stops the
		/// load before any list is touched.
		/// </summary>
		protected virtual void InitializeSessionImporterUserControl(SessionImporterUserControl control)
		{
			try
			{
				ProvideDatabaseAccess();

				control.SessionImportEnabled = clientProxy.SupportedInterface<IChangeReporterSession2DBImporter>().GetDatabaseImportFeatureState(clientProxy);

				// The archived snapshot times read from disk are local, as are the database times,
				// so the two lists can be compared directly.
				List<DateTime> archivedSessionList = new List<DateTime>();

				// Getting list of Snapshots for the current server in LOCAL time!!!
				archivedSessionList = ADSnaps_Shared_functions.GetAvailableSnapshotsToLocalTime(GetStoreDataPath(clientProxy), GetServerProperName(clientProxy));

				ConfRepGeneralWorkflow reporting = new ConfRepGeneralWorkflow(GetConnectString(clientProxy), GetServerProperName(clientProxy));

				// Gettting list of sessions in LOCAL time!!!
				List<DateTime> importedSessionList = new List<DateTime>();
				try
				{
					// If the overload taking 1 throws, the parameterless overload is used instead.
					importedSessionList = reporting.GetAvailableSessionsDateTime( 1 );
				}
				catch
				{
					importedSessionList = reporting.GetAvailableSessionsDateTime();
				}

				List<DateTime> eqLogList = new List<DateTime>();

				// Matches are collected first and removed in a second loop, because removing from
				// a List while enumerating it throws InvalidOperationException. For example,
				// archived {A, B, C} and imported {B} leave Available {A, C}. Imported sessions
				// with no snapshot on disk still appear in the Imported list.
				foreach( DateTime item in archivedSessionList )
				{
					if ( importedSessionList.Contains( item ) )
						eqLogList.Add( item );
				}

				foreach( DateTime item in eqLogList )
				{
					archivedSessionList.Remove( item );
				}

				ArrayList lt = new ArrayList(archivedSessionList);
				ArrayList il = new ArrayList(importedSessionList);

				// Clearing listboxs
				control.AvailableSessions.Clear();
				// The Initial collections get the same entries as the visible lists, so the next
				// import compares against exactly what was loaded.
				control.InitialAvailableSessions.Clear();
				control.ImportedSessions.Clear();
				control.InitialImportedSessions.Clear();
			

				foreach (object item in lt)
				{
					control.AvailableSessions.Add(item);
					control.InitialAvailableSessions.Add(item);
				}
				foreach (object item in il)
				{
					control.ImportedSessions.Add(item);
					control.InitialImportedSessions.Add(item);
				}

				control.SetIcons();
			}
			catch(Exception ex)
			{
				// Errors are shown but not rethrown, so the Load, Reset and completion paths
				// continue with whatever the lists hold.
				MessageBox.Show( control, String.Format( @"An error occurred while trying to initialize Import tab. Error details: {0}",
					ex.Message ),
                    clientProxy.ProviderDisplayName,
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error );
			}
		}

		/// <summary>
		/// The method returns true or throws; it never returns false.
		/// </summary>
		bool GetReportingInterface( string sqlServer, string user, string password, bool isIntegratedSecurityEnabled)
		{
            if (! ValidateConnectionString( sqlServer, user, password, isIntegratedSecurityEnabled))
                throw new Exception("Provider encountered an error while trying to validate connection string.");

            DB_Utils.ConnectSQLServer( sqlServer, isIntegratedSecurityEnabled, user, password );
            return true;
		}

		bool ValidateConnectionString( string sqlServer, string user, string password, bool isIntegratedSecurityEnabled )
		{
			string strErr = sqlServer;
			// The check fails on an empty server name, or, without integrated security, on an
			// empty user or password. With integrated security, empty credentials pass.
			if ((string.IsNullOrEmpty(strErr)) || (!isIntegratedSecurityEnabled && (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))))
			{
				return false;
			}
			else
			{
				return true;
			}
		}

        /// <summary>
        /// Every failed check throws, so callers only ever see true. The checks run in order:
        /// connect, then existence, then version, then the DBSaver check.
        /// </summary>
        bool ProvideDatabaseAccess()
        {
            EllaVan.ChangeReporterConfigurator.SQLReportingSettings settings = clientProxy.SQLReportingSettings;

            GetReportingInterface(settings.SQLServer, settings.User, settings.Password, settings.IsIntegratedSecurityEnabled);

            bool isExists = DB_Utils.DatabaseExists( settings.SQLServer, settings.DataBase, settings.IsIntegratedSecurityEnabled, settings.User, settings.Password );

            if ( !isExists )
            {
                throw new Exception( string.Format("ADCR database '{0}' was not found on server '{1}'.", settings.DataBase, settings.SQLServer ) );
            }

            if ( !DB_Utils.CheckDBVersionBeforeSaveProductChanges( clientProxy.ProviderLicInfo.DB_productCode, clientProxy.ProviderLicInfo.ProductCode, settings.SQLServer, settings.DataBase, settings.User, settings.Password, settings.IsIntegratedSecurityEnabled ) )
            {
                throw new Exception( EllaVanLib.DB_Utils.UncompatibleDB );
            }

            // The name passed on combines the product name and the raw managed object name,
            // separated by " / ".
            string dbProductName = clientProxy.ProviderLicInfo.ProductName + " / " + clientProxy.ManagedObjectName;
            DBSaver dbSaver = new DBSaver();
            dbSaver.CheckDatabase( clientProxy.ProviderLicInfo.DB_productCode, dbProductName, clientProxy.ManagedObjectDisplayName);
            return true;
        }

		void Control_ApplyButtonClicked(object sender, EventArgs e)
		{
			// Only errors thrown on the UI thread land here, such as a RunWorkerAsync call while
			// the worker is busy; errors inside DoWork go to RunWorkerCompleted.
			try
			{
				ImportData(sender as SessionImporterUserControl);
			}
			catch(Exception ex)
			{
				MessageBox.Show(sender as UserControl, String.Format("Error while trying to import data. Error details: {0}",
					ex.Message),
					clientProxy.ProviderDisplayName,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
				Trace.TraceError("Error while trying to import data. Error details: {0}", ex.ToString());
			}
		}
	}
}
