/*
 * Exports a chosen event log for one computer and a chosen date range from a profile's repository
 * into a .elf file. Choosing a profile loads its computers, choosing a computer lists the event
 * logs found in that computer's .bin files, and the view button normalises the dates and calls
 * WriteEventFile. WriteEventFile makes two passes through GetEventsCount: a counting pass that
 * sizes the progress bar, then a writing pass run through RunTask that feeds records into an
 * EvtFile. The stopped flag, guarded by observerMutex, lets CancelTask end the writing loop, and
 * the executed event tells WriteEventFile that RunTask has finished.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.IO;
using EllaVanLib;
using sessioninterfaces;
using RepositoryLib;
using System.Security.Principal;
using System.Security.Permissions;
using ELMLib;
using ELMLib.Logging;

namespace EventManager
{
    public partial class FormEventViewer : System.Windows.Forms.Form , ILongTask
	{
		/// <summary>
		/// Set to true when the selected profile has no computers, the selected computer has no
		/// .bin files, there are no event logs to export, or loading fails.
		/// </summary>
		public static bool no_data;

		/// <summary>
		/// Repository folder of the selected profile; subfolders named after computers hold the
		/// .bin files.
		/// </summary>
		string repository_path;
		/// <summary>
		/// Decoded profile name; GetEventsCount re-encodes it to find its LogsInfoManager in logs.
		/// </summary>
		string selectedManager;
		List<string> tmp_rep_folders = new List<string>();

		/// <summary>
		/// Inputs for the unattended export, read by LoadData only when Quiet_Mode_Rep_Creating is
		/// set.
		/// </summary>
		public static DateTime param_date1;
		public static DateTime param_date2;
		public static string param_SERVER_NAME;
		public static string param_Event_log;
                                          
		/// <summary>
		/// When set, LoadData fills the controls from the param_ fields and starts the export
		/// itself, and messages go to the trace log instead of message boxes.
		/// </summary>
		public  static readonly bool Quiet_Mode_Rep_Creating = false;
		public  static string Quiet_Mode_Rep_Provider = string.Empty;
		public static string param_file_path = string.Empty;

		/// <summary>
		/// Created anew for each export in WriteEventFile; RunTask and GetEventsCount report
		/// progress through it and set its max to 0 to mark an empty result.
		/// </summary>
		private ProgressBarF pbar = null;

		/// <summary>
		/// Guards stopped, which CancelProcess writes and ProcessStopped reads between each line of
		/// the writing pass.
		/// </summary>
		readonly Mutex observerMutex = new Mutex();
		/// <summary>
		/// Reset before each export and set by RunTask once the writing pass ends, so
		/// WriteEventFile can wait for it.
		/// </summary>
		readonly ManualResetEvent executed = new ManualResetEvent( false );

		bool stopped = false;

		/// <summary>
		/// Created on first use and collects the paths of the export files that exist after an
		/// export.
		/// </summary>
		List<string> imList;
        /// <summary>
        /// Holds the exception message caught in RunTask so that WriteEventFile can report it after
        /// the wait.
        /// </summary>
        string err_mess = string.Empty;

		/// <summary>
		/// Copies of the picker values taken by WriteEventFile, so GetEventsCount reads these
		/// fields rather than the controls.
		/// </summary>
		DateTime start_date;
		DateTime end_date;
		string processed_computer;
		string processed_event = string.Empty;
		string processed_file = string.Empty;

		/// <summary>
		/// Passed to each LogsInfoManager built in reloadLogsAndFiles.
		/// </summary>
		readonly IHealthDataProvider healthDataProvider;

		List<TaskInfo> tasks = new List<TaskInfo>();
		/// <summary>
		/// Keyed by the encoded profile name from TaskInfo.Profile; Dictionary.Add throws if two
		/// tasks share a profile.
		/// </summary>
		Dictionary<string,LogsInfoManager> logs = new Dictionary<string, LogsInfoManager>();
		string tmpDir;

		/// <summary>
		/// Builds the log managers and the profile list from tasksInfo, then selects profile as the
		/// current one when one of the decoded task profile names equals it.
		/// </summary>
		public FormEventViewer(
			List<TaskInfo> tasksInfo,
			string profile,
			IHealthDataProvider healthProvider,
			string tempDir)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The start picker opens two days before its initial value.
			numericalStartDate.Value = numericalStartDate.Value.AddDays(-2);

			tasks = tasksInfo;
			healthDataProvider = healthProvider;
			tmpDir = tempDir;
			if(tasksInfo.Count > 0)
			{
				// logs must be filled before the profile is selected, because selecting it runs
				// the computer handler, which looks up logs.
				reloadLogsAndFiles();
				FillProfilesList();
				// Setting the index raises SelectedValueChanged, which runs
				// cmbProfileList_SelectedValueChanged and LoadData.
				cmbProfileList.SelectedIndex = 0;
			}
			ViewButton_EnableLogic();

			if(!string.IsNullOrEmpty(profile))
			{
				// Combo items were added in the same order as tasksInfo, so i indexes both; the
				// loop does not stop at a match, so the last matching task is selected.
				for(int i = 0; i<tasksInfo.Count; ++i)
				{
					TaskInfo ti = tasksInfo[i];
					if(Shared_Methods.ConvertEncodedManObjNameToNormal(ti.Profile) == profile)
					{
						cmbProfileList.SelectedIndex = i;
					}
				}
			}
		}

		/// <summary>
		/// Refills the computer list for repository_path; selecting the first computer cascades
		/// into filling the event log list.
		/// </summary>
		private void LoadData()
		{
			try
			{
				cmbEventLogs.Items.Clear();
				cmbComputers.Items.Clear();

				List<string> vals =Repository.GetComputers( repository_path );

				if (vals.Count == 0)
				{
					no_data = true;
					Trace.TraceInformation( "No reports at " + repository_path );
				}
				else
				{
					Trace.TraceInformation( vals.Count + " reports at " + repository_path );
					foreach( string ss in vals)
					{
						cmbComputers.Items.Add( ss );
					}
					no_data = false;
					// Raises the computer handler, which fills cmbEventLogs for this computer.
					cmbComputers.SelectedIndex = 0;
				}

                if (Quiet_Mode_Rep_Creating )
                {
					this.numericalStartDate.Value = param_date1;
					this.numericalEndDate.Value = param_date2;
					this.cmbComputers.SelectedIndex = cmbComputers.Items.IndexOf(param_SERVER_NAME);
                	// Event log names keep "≤" where the displayed name has "/", so it is swapped
                	// before the lookup.
                	this.cmbEventLogs.SelectedIndex = cmbEventLogs.Items.IndexOf(param_Event_log.Replace("≤", "/")); 
					ViewButton_Click( null, null );
				}

			}
			catch( Exception cx )
			{
				MessageBox.Show( cx.Message, MessageTexts.sr(), MessageBoxButtons.OK,  MessageBoxIcon.Error);
				no_data = true;
			}
		}

		private void FillProfilesList()
		{
			foreach(TaskInfo ti in tasks)
			{
				cmbProfileList.Items.Add(Shared_Methods.ConvertEncodedManObjNameToNormal(ti.Profile));
			}
		}

		/// <summary>
		/// Creates one LogsInfoManager per task and loads every computer found in that task's
		/// repository.
		/// </summary>
		private void reloadLogsAndFiles()
		{
			foreach(TaskInfo ti in tasks)
			{
				logs.Add(ti.Profile, new LogsInfoManager(ti.FullRepositoryPath, healthDataProvider));
                List<string> machines = Repository.GetComputers(ti.FullRepositoryPath);
                foreach (string machine in machines)
                {
                    logs[ti.Profile].Load(machine);
                }
			}
		}


		public void CancelTask()
		{
			CancelProcess();
		}

		/// <summary>
		/// The writing pass; it runs the event copy, keeps any error message for WriteEventFile,
		/// and then releases the waiting thread.
		/// </summary>
		public void RunTask()
		{
			int size = 0;
			
			try
			{
				size  = GetEventsCount( false );
			}
			catch( Exception cx )
			{
				err_mess = cx.Message;
			}

			// Complete and Set run even after an exception, so WriteEventFile's WaitOne always
			// returns.
			pbar.Complete();
			executed.Set();
			// A pass that read nothing leaves max at 0, which makes WriteEventFile delete the
			// file.
			if( 0 == size )
			{
				pbar.max = 0;
			}
		}

		/// <summary>
		/// Fills cmbEventLogs with the distinct event log names parsed from the .bin files in the
		/// selected computer's folder.
		/// </summary>
		private void cmbComputers_SelectedValueChanged(object sender, System.EventArgs e)
		{
			if( cmbComputers.SelectedIndex >= 0 )
				processed_computer = cmbComputers.SelectedItem.ToString();
			if( !Directory.Exists( repository_path + @"\" + cmbComputers.Text ) )
				return;
			string[] files = Directory.GetFiles( repository_path + @"\" + cmbComputers.Text, "*.bin", System.IO.SearchOption.TopDirectoryOnly );

			cmbEventLogs.Items.Clear();
			if (0 == files.Length)
			{
				no_data = true;
				viewButton.Enabled = false;
				return;
			}
			foreach(string fl in files)
			{
				try
				{
                    string fileComputerDir = cmbComputers.Text;
                    string name = Path.GetFileName(fl);
                    // Maps the stored file name to the name that ParseEventFileName understands;
                    // when the manager gives nothing back, the full path is parsed instead.
                    name = logs[Shared_Methods.ConvertNormalToEncodedManObjName(cmbProfileList.SelectedItem.ToString())].GetOldFileName(name, cmbComputers.SelectedItem.ToString());
                    if (string.IsNullOrEmpty(name))
                    {
                        name = fl;
                    }

                    string eventLogName;
                    uint dwMinNum;
                    DateTime min;
                    uint dwMaxNum;
                    DateTime max;

                    // A name that fails to parse throws, and the catch below traces it and skips
                    // only that file.
                    if (!SafeRepository.ParseEventFileName(name, fileComputerDir, out eventLogName, out dwMinNum, out min, out dwMaxNum, out max))
                    {
                        throw new ArgumentException(fileComputerDir, name);
                    }

					eventLogName = eventLogName.Replace("≤", "/");
					if( !cmbEventLogs.Items.Contains( eventLogName ) )
					{
						cmbEventLogs.Items.Add( eventLogName );
					}
					// The first log found becomes the selection.
					cmbEventLogs.SelectedIndex = 0;
				}
				catch( Exception ex )
				{
					Trace.TraceError( ex.ToString() );
				}
			}
            // The designer sets no Tag on cmbComputers, so the button state is refreshed when that
            // combo raises this event.
            if (((Control)sender).Tag == null)
			    ViewButton_EnableLogic();
		}

		/// <summary>
		/// Checks the dates, asks for a target file (or uses param_file_path in quiet mode), writes
		/// it, and records the file if it was kept.
		/// </summary>
		private void ViewButton_Click(object sender, System.EventArgs e)
		{
			DateTime min;

            if (cmbEventLogs.Items.Count == 0)
			{
				no_data = true;
				viewButton.Enabled = false;
				return;
			}

			numericalStartDate.Value = convert_date_time( numericalStartDate.Value );

			// The end date is moved to the last second of its day: an end of day D at 14:20
			// becomes day D+1 at 14:20, then D+1 at 00:00, then D at 23:59:59.
			min = convert_date_time( numericalEndDate.Value.AddDays( 1 ) );
			numericalEndDate.Value = min.Subtract(new TimeSpan(0,0,1));
			// A start day later than the end day stops the export with a message.
			if( ( numericalEndDate.Value - numericalStartDate.Value ).Ticks < 0 )
			{
				if (Quiet_Mode_Rep_Creating == false)
				MessageBox.Show( MessageTexts.tb(), MessageTexts.sr(), MessageBoxButtons.OK,  MessageBoxIcon.Error);
                else
                    Trace.TraceError("Quiet_Mode_Rep_Creating: " + MessageTexts.tb());
				return;
			}

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Ellavan Event Files| *.elf";
			dlg.Title = ResourceStrings.GetText15();
			// Slashes in the log name become dashes so they are not read as folder separators in
			// the file name.
			dlg.FileName = Funcs.EvtFileName(cmbComputers.Text, cmbEventLogs.Text.Replace('/', '-'),
				numericalStartDate.Value, numericalEndDate.Value ) + ".elf";

			try
			{
				if (Quiet_Mode_Rep_Creating)
				{
					WriteEventFile(param_file_path);
				}
				else
				if (DialogResult.OK == dlg.ShowDialog())
					WriteEventFile(dlg.FileName);
			}
			catch (Exception esc)
			{
				System.Diagnostics.Trace.TraceError(esc.StackTrace);

				if (Quiet_Mode_Rep_Creating == false)
				MessageBox.Show(esc.Message, MessageTexts.sr(), MessageBoxButtons.OK,  MessageBoxIcon.Error);
				else
                    Trace.TraceError("Quiet_Mode_Rep_Creating: " + esc.Message);

				return;
			}
			
			// Read from the dialog even when quiet mode wrote to param_file_path.
			string tmpFileName = dlg.FileName;

			if (imList == null)
			{
				imList = new List<string>();
			}

			// WriteEventFile deletes files that got no records, so only exports with data reach
			// the list and the statistics report.
			if (File.Exists(tmpFileName))
			{
				imList.Add(tmpFileName);

				/*STATISTICS*/
                try
                {
                    if (!Quiet_Mode_Rep_Creating) Reporting.ReportViewApplicationRun(tmpFileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, MessageTexts.sr(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
				/*STATISTICS*/
			}
		}

		private void cmbEventLogs_SelectedIndexChanged(object sender, EventArgs e)
        {
            ViewButton_EnableLogic();
		}


		/// <summary>
		/// The button needs both a computer and an event log shown.
		/// </summary>
		private void ViewButton_EnableLogic()
		{
			bool valid = (cmbComputers.Text.Length > 0) && (cmbEventLogs.Text.Length > 0);
			viewButton.Enabled = valid;
		}

		/// <summary>
		/// Gives midnight of dt's day by formatting the date with the current culture's short date
		/// pattern and parsing it back.
		/// </summary>
		private DateTime convert_date_time( DateTime dt )
		{
			DateTime ldt = dt.Date;

			return Convert.ToDateTime( ldt.ToShortDateString() + " 00:00:00 " );
		}

		/// <summary>
		/// Snapshots the form state, counts the matching events to size the progress bar, runs the
		/// writing pass through pbar.Do, and then reports the outcome.
		/// </summary>
		private void WriteEventFile( string fl_name )
		{
			System.Diagnostics.Trace.TraceInformation( "Start date: " + numericalStartDate.Value.ToString() + "  end date: " + numericalEndDate.Value.ToString() );
			try
			{
				// Without this reset, a signal left from an earlier export would let WaitOne
				// return before the new pass ends.
				executed.Reset();
				this.processed_file = fl_name.Replace( '%','_' );
				this.processed_event = cmbEventLogs.Text;
				this.start_date = numericalStartDate.Value;
				this.end_date = numericalEndDate.Value;

				err_mess = string.Empty;
				this.stopped = false;

				if(Quiet_Mode_Rep_Creating)
				{
					EllaVanLib.ProgressBarF.ExportToSharedMemory_Progress = true;
                    pbar = new ProgressBarF();
                    pbar.pbar_Export_Data_Variable_Name = sessioninterfaces.Shared_Methods.GetProviderVariable(eSessionProvider.RUN_REPORT_PARAMETERS_EVENT_MANAGER);
				}
				else 
					pbar = new ProgressBarF(true);
              
                pbar.min = 0;
				// Counting pass only: it adds up record spans from file names and opens no file
				// contents.
				int size = GetEventsCount( true );
				pbar.max = size;
				pbar.current = 0;
				pbar.title = ResourceStrings.GetText27();
				pbar.currentText = MessageTexts.tf();

                EllaVanLib.ELM_reporting.Quiet_mode_Reporting = Quiet_Mode_Rep_Creating;

				// When the count is zero, Do is skipped and the empty-result branch below runs at
				// once.
				if( pbar.max != 0 )
				{
					pbar.Do( this ); //This function call events processing
					executed.WaitOne();
				}

				// max is 0 when nothing was counted, when RunTask read nothing, or when no record
				// was written; the output file is then removed and the message tells a cancel
				// apart from an empty result.
				if( 0 == pbar.max )
				{
					File.Delete( fl_name );

                    if (Quiet_Mode_Rep_Creating == false)
                        MessageBox.Show(pbar.doCancel ? MessageTexts.tt() : MessageTexts.td(), MessageTexts.sr(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
				}
				pbar = null;

                if(Quiet_Mode_Rep_Creating == false)
                if (err_mess.Length > 0)
                    MessageBox.Show(err_mess, MessageTexts.sr(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                {
                    if (ProcessStopped())
                        MessageBox.Show(MessageTexts.tc(), MessageTexts.sr(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        MessageBox.Show(MessageTexts.te(), MessageTexts.sr(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                    if (err_mess.Length > 0)
                        Trace.TraceError("Quiet_Mode_Rep_Creating: " + err_mess);
			}
			catch( Exception e )
			{
				Trace.TraceError( e.StackTrace );
				MessageBox.Show( e.Message, MessageTexts.sr(), MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		/// <summary>
		/// Marks the export as stopped under the mutex; the writing loop sees it before its next
		/// line.
		/// </summary>
		private void CancelProcess()
		{
			observerMutex.WaitOne();
			stopped = true;
			observerMutex.ReleaseMutex();
		}

		private bool ProcessStopped()
		{
			observerMutex.WaitOne();
			bool tmp = stopped;
			observerMutex.ReleaseMutex();
			return tmp;
		}

		/// <summary>
		/// With reading true it returns an estimated record count; with reading false it copies
		/// every line of the matching files into an EvtFile and returns the number of lines read.
		/// </summary>
		private int GetEventsCount( bool reading )
		{
			FormEventViewer.EvtFile fle = null;

			int cnt = 0, cur_cnt = 0;

			if( !reading )
			{
				// EvtFile gets the range in UTC, while the overlap test below compares local
				// times.
				fle = new FormEventViewer.EvtFile( 
					processed_file, 
					start_date.ToUniversalTime(),
					end_date.ToUniversalTime() );
			}

			string[] files = Directory.GetFiles( repository_path + @"\" + cmbComputers.Text, "*.bin",
				System.IO.SearchOption.TopDirectoryOnly );
			foreach(string fl in files)
			{
				try
				{
                    string fileComputerDir = cmbComputers.Text;

                    string name = Path.GetFileName(fl);
                    // The manager is taken from selectedManager, and GetOldFileName is given
                    // processed_computer, not the combo text.
                    name = logs[Shared_Methods.ConvertNormalToEncodedManObjName(selectedManager)].GetOldFileName(name, processed_computer);
                    if (string.IsNullOrEmpty(name))
                    {
                        name = fl;
                    }

                    string eventLogName;
                    uint dwMinNum;
                    DateTime min;
                    uint dwMaxNum;
                    DateTime max;

                    if (!SafeRepository.ParseEventFileName(name, fileComputerDir, out eventLogName, out dwMinNum, out min, out dwMaxNum, out max))
                    {
                        throw new ArgumentException(fileComputerDir, name);
                    }

                    // The log name is compared without regard to case against the name chosen in
                    // the combo.
                    if( string.Compare( eventLogName.Replace("≤", "/"), processed_event, true ) == 0 )
					{
						// A file is used when its [min, max] span and the chosen range overlap,
						// meaning either end of one lies between the ends of the other as
						// Repository.IsDateBetween judges.
						if( Repository.IsDateBetween( min.ToLocalTime(), start_date, end_date ) ||
						Repository.IsDateBetween( max.ToLocalTime(), start_date, end_date ) ||
						Repository.IsDateBetween( start_date, min.ToLocalTime(), max.ToLocalTime() ) ||
						Repository.IsDateBetween( end_date, min.ToLocalTime(), max.ToLocalTime() ) )
						{
							if( reading )
							{
								// A span of 100 to 150 adds 50; if the first matching file has a
								// span of 0, the count starts at 1, so a file numbered 7 to 7
								// still counts one record.
								if(0 == dwMaxNum-dwMinNum && cnt==0 )
								{
									cnt = 1;//It seems that there is a bug in services that provides eventlogs
								}
			                    cnt+= ( int )( dwMaxNum-dwMinNum );
							}
							else
							{
                                // The .bin file is read through GzipFileSource, which is given
                                // tmpDir, and one line at a time becomes one record.
                                GzipFileSource bin = new GzipFileSource(fl, tmpDir);

								StreamReader sr = new StreamReader( bin.OpenStream() );
								// Cancellation is checked once per line, so a stop ends the file
								// part-way and skips the rest.
								while( !sr.EndOfStream && !( ProcessStopped() ) )
								{
									pbar.ShowProgress( ++cur_cnt );

									fle.AddLogRecord( sr.ReadLine() );
								}
								sr.Close();
								bin.Close2();
							}
						}
					}
				}
				catch( Exception e )
				{
					Trace.TraceWarning( "File: \"{0}\"\r\nMessage: \"{1}\"", fl, e.ToString() );
				}
			}
			// m_uCurRN starts at 1, so a value of at most 1 means no record passed the date filter
			// and the file will be deleted.
			if( fle != null )
			{
                if (fle.m_uCurRN <= 1)
                    pbar.max = 0;
				fle.Close();
			}	
			return reading ? cnt : cur_cnt;
		}

		/// <summary>
		/// Switches the event log combo to owner drawing; the designer already attaches
		/// SelectedIndexChanged, so ViewButton_EnableLogic runs twice per change.
		/// </summary>
		private void FormEventViewer_Load(object sender, System.EventArgs e)
		{
			//Adjust event log combo box
			cmbEventLogs.DrawMode = DrawMode.OwnerDrawFixed;
			this.cmbEventLogs.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbEventLogs_DrawItem);
			this.cmbEventLogs.DropDownClosed += new System.EventHandler(this.cmbEventLogs_DropDownClosed);
			this.cmbEventLogs.SelectedIndexChanged += new System.EventHandler(this.cmbEventLogs_SelectedIndexChanged);
        }

		/// <summary>
		/// Draws each item in white when it is selected and in black when it is not.
		/// </summary>
		private void cmbEventLogs_DrawItem(object sender, DrawItemEventArgs e)
		{
			if( e.Index < 0 ) return;

			//Draw item 
			string text = cmbEventLogs.GetItemText(cmbEventLogs.Items[e.Index]);
			e.DrawBackground();
			// When the highlighted item is longer than 43 characters its full text is shown in a
			// tooltip below it; a shorter highlighted item hides the tooltip.
			e.Graphics.DrawString(text, e.Font, ((e.State & DrawItemState.Selected) == DrawItemState.Selected)?Brushes.White:Brushes.Black, new Point(e.Bounds.X, e.Bounds.Y));

			//Show tooltip for long text
			if( ((e.State & DrawItemState.Selected) == DrawItemState.Selected) && text.Length > 43 )
	
				toolTip1.Show(text, cmbEventLogs, e.Bounds.Left, e.Bounds.Bottom);
			else if( ((e.State & DrawItemState.Selected) == DrawItemState.Selected) && !(text.Length > 43) )
				toolTip1.Hide(cmbEventLogs);
		}

		/// <summary>
		/// Switches repository_path and selectedManager to the chosen task, then reloads the
		/// computers and logs.
		/// </summary>
		private void cmbProfileList_SelectedValueChanged(object sender, System.EventArgs e)
		{
			//Change repository path
			if(cmbProfileList.SelectedIndex >= 0)
			{
				repository_path = tasks[cmbProfileList.SelectedIndex].FullRepositoryPath;
                selectedManager = cmbProfileList.SelectedItem.ToString();
            }
            LoadData();
			ViewButton_EnableLogic();
		}

		/// <summary>
		/// Exceptions thrown while the base form handles a message are caught and dropped, so they
		/// do not leave the message loop.
		/// </summary>
		protected override void WndProc(ref Message m)
		{

			try
			{
				base.WndProc(ref m);
			}
			catch (Exception)
			{
			}
		}

		private void buttonExit_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Also attached to the combo's Leave and to the form's LocationChanged, so the tooltip is
		/// hidden in those cases too.
		/// </summary>
		private void cmbEventLogs_DropDownClosed(object sender, System.EventArgs e)
		{
			toolTip1.Hide(cmbEventLogs);
		}

        /// <summary>
        /// Chooses the type written into each record: the keyword bits come first, with audit
        /// success checked before audit failure, and then the level.
        /// </summary>
        private static EventType EventTypeToInt(int type, ulong keywords)
        {
            if ((keywords & 0x20000000000000) == 0x20000000000000)
                return EventType.AuditSuccess;
            if ((keywords & 0x10000000000000) == 0x10000000000000)
                return EventType.AuditFailure;
            // Level 2 gives Error, 3 gives Warning, 0 or 4 gives Information, and any other level
            // gives SuccessAudit.
            switch (type)
            {
                case 2:
                    return EventType.Error;
                case 3:
                    return EventType.Warning;
                case 0:
                case 4:
                    return EventType.Information;
                default:
                    return EventType.SuccessAudit;
             }
             
        }

        public partial class EvtFile
        {//Header
            /// <summary>
            /// Header arrays; AddLogRecord updates their counters and Close writes them out.
            /// </summary>
            readonly uint[] ph;
            readonly uint[] fh;
        	BinaryWriter sw;
            FileStream fs;
            NewEventLogRecord rec;
            private DateTime m_start;
            private DateTime m_end;

            /// <summary>
            /// Number for the next record, starting at 1; after n records it is n+1.
            /// </summary>
            public  uint m_uCurRN = 1;

            /// <summary>
            /// Appends fh after the last record, then seeks to offset 0 and writes ph over the
            /// start of the file, so the counts gathered in ph end up there.
            /// </summary>
            public void Close()
            {//Header

                foreach( uint digit in fh )
                    sw.Write( digit );
                sw.Seek( 0, SeekOrigin.Begin );
                foreach( uint digit in ph )
                    sw.Write( digit );
                sw.Close();
                fs.Close();
            }

            /// <summary>
            /// Parses one line and writes it as a record when its date lies strictly inside the
            /// range; a line that fails to parse is traced and skipped.
            /// </summary>
            public void AddLogRecord( string strRecord )
            {
                try
                {
                    NewEventLogRecord newRec = NewEventLogRecord.Parse(strRecord);
                    rec = newRec;

                    // A record dated exactly at m_start or m_end is dropped.
                    if ((rec.evtDate <= m_start) || (rec.evtDate >= m_end))
                        return;

                    // Above int.MaxValue the cast gives a negative number, which is flipped back
                    // to a positive one.
                    rec.RecordNumber = (int)m_uCurRN;
                    if (rec.RecordNumber < 0)
                        rec.RecordNumber = -rec.RecordNumber;

                    // The first record written sets ph[7] and fh[8] to 1.
                    if (1 == m_uCurRN)
                    {
                        ph[ 7 ] = 1;
                        fh[ 8 ] = 1;
                    }

                    // The length of each record is added to ph[8] and ph[5], and the new next
                    // number goes into ph[6] and fh[7].
                    uint rl = write_record();

                    ph[ 8 ] += rl;
                    ph[ 5 ] += rl;

                    ++m_uCurRN;
                    ph[ 6 ] = m_uCurRN;
                    fh[ 7 ] = m_uCurRN;
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Error on reading record from CollectEngine log:" + ex.ToString());
                }
            }

            /// <summary>
            /// Writes the characters and then a 16-bit zero; write_record counts two bytes per
            /// character plus this terminator.
            /// </summary>
            private void write_u_string( string s )
            {
                sw.Write( s.ToCharArray(), 0, s.ToCharArray().Length );
                sw.Write( Convert.ToUInt16( 0 ) );
            }

            /// <summary>
            /// Writes one record as a length, the fixed fields, source name, computer name,
            /// optional binary SID, strings, zero padding and the length again, and returns that
            /// length.
            /// </summary>
            private uint write_record()
            {
                const uint rec_length_min_row = 4;

                // Offset at which the code places the source name; the SID offset and the string
                // offset are measured from here.
                const uint rec_sid_offset_min_row = 56;
                // Source "App" gives (3+1)*2 = 8 bytes.
                uint rec_sourceName_length = (uint)(rec.EventSource.Length + 1)*2;
                uint rec_computerName_length = (uint)(rec.Computer.Length + 1) * 2;
                uint rec_sid_len = 0;
                byte [] User;
                User = null;
                // A SID that SecurityIdentifier rejects is left out, and its length stays 0.
                if( rec.Sid.Length > 0 )
                {
                    try
                    {
                        SecurityIdentifier userSID = new SecurityIdentifier( rec.Sid );
                        User = new byte[ userSID.BinaryLength ];
                        userSID.GetBinaryForm( User, 0 );
                        rec_sid_len = (uint)userSID.BinaryLength;
                    }
                    catch( Exception )
                    {
                        //Nothing to do
                    }
                }

                // Strings start after the names and the SID; with 8-byte names and no SID that is
                // 56+8+8 = 72.
                uint rec_strings_offset = rec_sid_offset_min_row + rec_sourceName_length + rec_computerName_length + rec_sid_len;

                uint rec_strings_len = 0;

                if( rec.Strings.Count > 0 )
                {
                    foreach(string s in rec.Strings)
                    {
                        rec_strings_len += (uint)(s.Length +1) * 2;
                    }
                }

                uint rec_length = rec_sid_offset_min_row 
                    + rec_sourceName_length 
                    + rec_computerName_length 
                    + rec_sid_len
                    + rec_strings_len;

                // Source "App", computer "PC1", no SID and strings ["x"] give 56+8+8+4 = 76; 76 &
                // 3 is 0, so mod is 4 and the total is 76+4+4 = 84, four zero bytes plus the
                // trailing length. A body of 78 gives a mod of 2 and also 84.
                uint mod = 4 - (rec_length & 0x3);
                rec_length += mod +rec_length_min_row;

                // The same length is written at both ends of the record.
                sw.Write( rec_length );
                sw.Write( ph[ 1 ] );
                sw.Write( rec.RecordNumber );
                sw.Write( rec.TimeGenereted );
                sw.Write( rec.TimeWritten );
                sw.Write( rec.EventID );
                sw.Write( (ushort)EventTypeToInt(rec.Level,rec.HKeywords) );
                sw.Write( Convert.ToUInt16( rec.Strings.Count ) );
                sw.Write( rec.EventCategory );
                sw.Write( Convert.ToUInt16( 0 ) );
                sw.Write( Convert.ToUInt32( 0 ) );
                sw.Write( rec_strings_offset );
                sw.Write( rec_sid_len );
                sw.Write( rec_sid_offset_min_row + rec_sourceName_length + rec_computerName_length );
                sw.Write( Convert.ToUInt32( 0 ) );
                sw.Write( Convert.ToUInt32( 0 ) );
                write_u_string( rec.EventSource );
                write_u_string( rec.Computer );
                if( User != null )
                    sw.Write( User );
                foreach(string s in rec.Strings)
                {
                    write_u_string( s );
                }
                if( mod != 0 )
                {
                    for( long n = 0; n < mod; ++n )
                        sw.Write( Convert.ToByte( 0 ) );
                }
                sw.Write( rec_length );
                return rec_length;
            }
        }
    }
}
