/*
 * Wraps the native addump library for managed callers. Each public method picks the 32-bit or
 * 64-bit import by IntPtr.Size and calls it. It then copies any native error text over a
 * resource-string default and frees the native buffer. When the returned code is negative, it
 * throws a COMException carrying that code. Instance methods first call InitTracing, which starts
 * native tracing once under a shared lock, and only after PrepareTracing has stored a non-empty
 * directory and file name; the static ConvertName and PackFile skip that step.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Ellavan.Common.Data;
using Ellavan.Auditing.EventLogProcessing;

namespace Ellavan.ADA.Common
{
    public class ADDumperClass : IAddumper
	{
		/// <summary>
		/// Bit flags meant to be OR-ed together; Enum.HasFlag or a mask test reads them back.
		/// </summary>
		public enum ReportOptions : int
		{
			optionReportNone = 0,
			optionReportAD = 0x01,
			optionReportECR = 0x02,
			optionReportGPO = 0x04,
			optionReportLogon = 0x08,
			/// <summary>
			/// optionReportAll is exactly the four report bits, 1+2+4+8 = 0x0F, so the two higher
			/// bits below stay outside it: optionReportAll | CollectADEvents gives 0x1F.
			/// </summary>
			optionReportAll = 0x0F,
			// The options DcCollector hands the native event collector (AD events with logon
			// collection, else high-water markers). Their native values are not in the tree: these
			// two new bits above optionReportAll are inferred.
			CollectADEvents = 0x10,
			EnableHighWaterMarkers = 0x20,
		}
		/// <summary>
		/// Flags that are likewise combined with OR.
		/// </summary>
		public enum CollectOptions : int
		{
			optionCollectLogonEvents = 1,
			optionResolveLogonMAC = 2,
			optionResolveLogonFQDN = 4,
			optionClearEventLogStrictFiltration = 8,
			optionCollectEtw = 0x10,
			// The names DcCollector uses: logon sessions are the logon events; bit 2 resolves the logon domain
			// DNS name (DcCollector).
			optionCollectLogsessionEvents = optionCollectLogonEvents,
			/// <summary>
			/// This name shares the value 2 with optionResolveLogonMAC, so a value with bit 2 set
			/// carries both names and nothing in the value tells them apart.
			/// </summary>
			optionResolveLogonDomainDns = 2
		}

		/// <summary>
		/// Every native function is imported twice under the same entry point, once from addump.dll
		/// and once from addump_x64.dll. The "Stub" save entry points take no errLog argument,
		/// while the "Extern" ones do. Each import returns an int status and hands error text back
		/// through an out pointer that ptrToStr reads and frees.
		/// </summary>
		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "SaveADDumpStub")]
		private extern static int SaveADDument(string domainDN, string domainCn, string omitPath, string filename, out IntPtr errorString);
		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "SaveADDumpExtern")]
		private extern static int SaveADDument(string domainDN, string domainCn, string omitPath, string filename, string errLog, out IntPtr errorString);

		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "SaveADDumpStub")]
		private extern static int SaveADDument_x64(string domainDN, string domainCn, string omitPath, string filename, out IntPtr errorString);
		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "SaveADDumpExtern")]
		private extern static int SaveADDument_x64(string domainDN, string domainCn, string omitPath, string filename, string errLog, out IntPtr errorString);

		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "SaveADDumpStartingFromDCStub")]
		private extern static int SaveADDumpStartingFromDC(string domainDC, string domainDN, string domainCn, string omitPath, string filename, out IntPtr errorString);
		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "SaveADDumpStartingFromDcExtern")]
		private extern static int SaveADDumpStartingFromDC(string domainDC, string domainDN, string domainCn, string omitPath, string filename, string errLog, out IntPtr errorString);

		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "SaveADDumpStartingFromDCStub")]
		private extern static int SaveADDumpStartingFromDC_x64(string domainDC, string domainDN, string domainCn, string omitPath, string filename, out IntPtr errorString);
		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "SaveADDumpStartingFromDcExtern")]
		private extern static int SaveADDumpStartingFromDC_x64(string domainDC, string domainDN, string domainCn, string omitPath, string filename, string errLog, out IntPtr errorString);

		/// <summary>
		/// The rollback imports report how many objects were restored through the out int; the
		/// variants below add a UNC name, a server name, or both.
		/// </summary>
		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "RollbackRemoveOperationStub")]
		private extern static int RollbackRemoveOperation(string szObjDN, string szContainerDN, out int pcObjectsRestored, out IntPtr ppErrorString);
		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "RollbackRemoveOperationStub")]
		private extern static int RollbackRemoveOperation_x64(string szObjDN, string szContainerDN, out int pcObjectsRestored, out IntPtr ppErrorString);

		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "UnpackFileStub")]
		private extern static int UnpackFile(string compressedFile, string uncompressedFile, out IntPtr ppErrorString);
		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "UnpackFileStub")]
		private extern static int UnpackFile_x64(string compressedFile, string uncompressedFile, out IntPtr ppErrorString);

		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "PackFileStub")]
		private extern static int PackFile(string uncompressedFile, string compressedFile, out IntPtr ppErrorString);
		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "PackFileStub")]
		private extern static int PackFile_x64(string uncompressedFile, string compressedFile, out IntPtr ppErrorString);

		/// <summary>
		/// The canonical name comes back as a native pointer, which the managed ConvertName turns
		/// into a string through ptrToStr.
		/// </summary>
		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "ConvertNameStub")]
		private extern static int ConvertName(string cszDN, out IntPtr pszCanonicalNameBSTR, out IntPtr ppErrorString);
		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "ConvertNameStub")]
		private extern static int ConvertName_x64(string cszDN, out IntPtr pszCanonicalNameBSTR, out IntPtr ppErrorString);

		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "GetAuditStatusStub")]
		private extern static int GetAuditStatus(string cszDNSName, out int pbADAuditingEnabled, out int pbAccountAuditingEnabled, out int pbLogonAuditingEnabled, out IntPtr ppErrorString);
		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "GetAuditStatusStub")]
		private extern static int GetAuditStatus_x64(string cszDNSName, out int pbADAuditingEnabled, out int pbAccountAuditingEnabled, out int pbLogonAuditingEnabled, out IntPtr ppErrorString);

		/// <summary>
		/// Record dates and event ids come back as plain ints, and the full-log flag as an int
		/// where nonzero means full.
		/// </summary>
		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "GetEventLogStatisticsStub")]
		private extern static int GetEventLogStatistics(string cszDNSName, out int poldest_record_date, out int poldest_event_id,out int pnewest_record_date, out int pnewest_event_id, out int peventLogFull, out IntPtr ppErrorString);
		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "GetEventLogStatisticsStub")]
		private extern static int GetEventLogStatistics_x64(string cszDNSName, out int poldest_record_date, out int poldest_event_id,out int pnewest_record_date, out int pnewest_event_id,out int peventLogFull, out IntPtr ppErrorString);

		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "RollbackRemoveOperationForSharedFolderStub")]
		private extern static int RollbackRemoveOperationForSharedFolder(string szObjDN, string szContainerDN, string szUNCName, out int pcObjectsRestored, out IntPtr ppErrorString);
		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "RollbackRemoveOperationForSharedFolderStub")]
		private extern static int RollbackRemoveOperationForSharedFolder_x64(string szObjDN, string szContainerDN, string szUNCName, out int pcObjectsRestored, out IntPtr ppErrorString);

		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "RollbackRemoveOperation2Stub")]
		private extern static int RollbackRemoveOperation2(string szObjDN, string szContainerDN, string szServerName, out int pcObjectsRestored, out IntPtr ppErrorString);
		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "RollbackRemoveOperation2Stub")]
		private extern static int RollbackRemoveOperation2_x64(string szObjDN, string szContainerDN, string szServerName, out int pcObjectsRestored, out IntPtr ppErrorString);

		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "RollbackRemoveOperationForSharedFolder2Stub")]
		private extern static int RollbackRemoveOperationForSharedFolder2(string szObjDN, string szContainerDN, string szUNCName, string szServerName, out int pcObjectsRestored, out IntPtr ppErrorString);
		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "RollbackRemoveOperationForSharedFolder2Stub")]
		private extern static int RollbackRemoveOperationForSharedFolder2_x64(string szObjDN, string szContainerDN, string szUNCName, string szServerName, out int pcObjectsRestored, out IntPtr ppErrorString);

		/// <summary>
		/// Unlike the other imports, InitTracing has no error-string out parameter.
		/// </summary>
		[DllImport("addump.dll", CharSet = CharSet.Unicode, EntryPoint = "InitTracing")]
		private extern static int InitTracing(string path_to_file, string filename, int iOptions);

		[DllImport("addump_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "InitTracing")]
		private extern static int InitTracing_x64(string path_to_file, string filename, int iOptions);


		/// <summary>
		/// Guards the three tracing fields below, so PrepareTracing and InitTracing on different
		/// threads see a consistent directory, file name and started flag.
		/// </summary>
		private static object locker = new object();
		/// <summary>
		/// Set only after the native InitTracing returns without throwing. Once true, directory and
		/// file name values stored later by PrepareTracing are never passed to native code.
		/// </summary>
		private static bool tracingInitialized = false;
		private static string tracingFileDir = null;
		private static string tracingFilename = null;


		public ADDumperClass()
		{
		}

		/// <summary>
		/// Static, so unlike the instance methods it does not call InitTracing first.
		/// </summary>
		public static void ConvertName( string distinguishedName, out string canonicalName )
		{
			IntPtr pCan = new IntPtr( 0 );
			IntPtr pErr = new IntPtr( 0 );

			int ret = 0;
			// canonicalName starts as String.Empty rather than null, because ptrToStr only copies
			// text into a non-null string. If no pointer comes back, the caller receives the empty
			// string.
			canonicalName = String.Empty;
			string errStr = ResourceStrings.GetString( -1403022846 );
			try
			{
				if (IntPtr.Size == 4)
				{
					ret = ConvertName( distinguishedName, out pCan, out pErr );
				}
				else
					ret = ConvertName_x64( distinguishedName, out pCan, out pErr );
			}
			finally
			{
				// Both conversions sit in finally so the native buffers are freed even if the call
				// throws. errStr keeps its resource default unless a native error pointer was
				// returned.
				ptrToStr( ref pCan, ref canonicalName );
				ptrToStr( ref pErr, ref errStr );
			}
			// A negative code, for example -5, throws with errStr as the message and -5 as
			// ErrorCode; zero or any positive code returns normally.
			if (ret < 0)
				throw new System.Runtime.InteropServices.COMException( errStr, ret );
		}

		public void GetAuditStatus( string dcName, out bool AD_auditing_enabled, out bool account_audting_enabled, out bool logon_audting_enabled )
		{
			InitTracing();

			IntPtr pErr = new IntPtr( 0 );
			int ret = 0;
			// Native code writes ints; the finally block turns each one into a bool, with any
			// nonzero value meaning true.
			int bad = 0, bacct_ad = 0, blog = 0;

			AD_auditing_enabled = false;
			account_audting_enabled = false;

			string errStr = ResourceStrings.GetString( -1403022802 );

			try
			{
				if (IntPtr.Size == 4)
				{
					ret = GetAuditStatus( dcName, out bad, out bacct_ad, out blog, out pErr );
				}
				else
					ret = GetAuditStatus_x64( dcName, out bad, out bacct_ad, out blog, out pErr );
			}
			finally
			{
				// These assignments run in finally, so if the native call throws, the locals are
				// still 0 and all three outputs are false before the exception propagates.
				AD_auditing_enabled = bad != 0;
				account_audting_enabled = bacct_ad != 0;
				logon_audting_enabled = blog != 0;


				ptrToStr( ref pErr, ref errStr );
			}
			if( ret < 0 )
				throw new System.Runtime.InteropServices.COMException( errStr, ret );
		}

		/// <summary>
		/// The numeric outputs are passed straight through to the native call. Only the full-log
		/// flag goes through an int local, because the native side writes an int.
		/// </summary>
		public void GetEventLogStatistics( string dcName, out int oldest_record_date, out int oldest_event_id, out int newest_record_date, out int newest_event_id, out bool event_log_full )
		{
			InitTracing();

			IntPtr pErr = new IntPtr( 0 );
			int ret = 0;
			int ev_log_full = 0;

			string errStr = ResourceStrings.GetString( -1403022791 );

			try
			{
				if (IntPtr.Size == 4)
				{
					ret = GetEventLogStatistics( dcName, out oldest_record_date, out oldest_event_id, out newest_record_date, out newest_event_id, out ev_log_full, out pErr );
				}
				else
					ret = GetEventLogStatistics_x64( dcName, out oldest_record_date, out oldest_event_id, out newest_record_date, out newest_event_id, out ev_log_full, out pErr );
			}
			finally
			{
				// A nonzero int means full; for example 1 gives true and 0 gives false.
				event_log_full = ev_log_full != 0;
				ptrToStr( ref pErr, ref errStr );
			}
			if (ret < 0)
				throw new System.Runtime.InteropServices.COMException( errStr, ret );
		}

		/// <summary>
		/// Static and without a tracing step; it packs sourceFile into packedFile, and a negative
		/// native code throws as in ConvertName.
		/// </summary>
		public static void PackFile( string sourceFile, string packedFile )
		{
			int ret = 0;
			IntPtr pErrorString = new IntPtr(0);
			string errorString = ResourceStrings.GetString( -1403022373 );
			try
			{
				if (IntPtr.Size == 4)
				{
					ret = PackFile( sourceFile, packedFile, out pErrorString );
				}
				else
					ret = PackFile_x64( sourceFile, packedFile, out pErrorString );
			}
			finally
			{
				ptrToStr( ref pErrorString, ref errorString );
			}
			if (ret < 0)
				throw new System.Runtime.InteropServices.COMException( errorString, ret );
		}

		/// <summary>
		/// Returns the restored-object count reported by native code. A negative status throws
		/// instead, so the count is lost in that case.
		/// </summary>
		public int RollbackRemoveOperation2( string szObjDN, string szContainerDN, string szServerName)
		{
			InitTracing();  

			IntPtr pErrorString = new IntPtr( 0 );
			int ret = 0;
			int rolledBackObjectCount = 0;
			string errorString = ResourceStrings.GetString( -1403022364 );
			try
			{
				if (IntPtr.Size == 4)
				{
					ret = RollbackRemoveOperation2( szObjDN, szContainerDN, szServerName, out rolledBackObjectCount, out pErrorString );
				}
				else
					ret = RollbackRemoveOperation2_x64( szObjDN, szContainerDN, szServerName, out rolledBackObjectCount, out pErrorString );
			}
			finally
			{
				ptrToStr( ref pErrorString, ref errorString );
			}
			if (ret < 0)
				throw new System.Runtime.InteropServices.COMException( errorString, ret );
			// Reached only when ret is zero or positive.
			return rolledBackObjectCount;
		}
		/// <summary>
		/// Same flow as RollbackRemoveOperation2, with the share's UNC name passed as an extra
		/// argument.
		/// </summary>
		public int RollbackRemoveOperationForSharedFolder2( string szObjDN, string szContainerDN, string szUNCName, string szServerName )
		{
			InitTracing();

			IntPtr pErrorString = new IntPtr( 0 );
			int ret = 0;
			int rolledBackObjectCount = 0;
			string errorString = ResourceStrings.GetString( -1403022459 );
			try
			{
				if (IntPtr.Size == 4)
				{
					ret = RollbackRemoveOperationForSharedFolder2( szObjDN, szContainerDN, szUNCName, szServerName, out rolledBackObjectCount, out pErrorString );
				}
				else
					ret = RollbackRemoveOperationForSharedFolder2_x64( szObjDN, szContainerDN, szUNCName, szServerName, out rolledBackObjectCount, out pErrorString );
			}
			finally
			{
				ptrToStr( ref pErrorString, ref errorString );
			}
			if (ret < 0)
				throw new System.Runtime.InteropServices.COMException( errorString, ret );
			return rolledBackObjectCount;
		}



		/// <summary>
		/// Calls the errLog-taking "Extern" entry point, with an explicit DC added to the arguments
		/// that SaveADDump takes.
		/// </summary>
		public void SaveADDumpStartingFromDC( string domainDC, string domainDN, string domainCn, string omitPath, string filename, string errLog )
		{
			InitTracing();

			IntPtr pErr = new IntPtr(0);
			int ret = 0;
			string errStr = ResourceStrings.GetString( -1403022411 );
			try
			{
				if (IntPtr.Size == 4)
				{
					ret = SaveADDumpStartingFromDC( domainDC, domainDN, domainCn, omitPath, filename, errLog, out pErr );
				}
				else
					ret = SaveADDumpStartingFromDC_x64( domainDC, domainDN, domainCn, omitPath, filename, errLog, out pErr );
			}
			finally
			{
				ptrToStr( ref pErr, ref errStr );
			}
			if (ret < 0)
				throw new System.Runtime.InteropServices.COMException( errStr, ret );
		}

		/// <summary>
		/// Calls the errLog-taking "Extern" entry point and shares its default error resource with
		/// SaveADDumpStartingFromDC.
		/// </summary>
		public void SaveADDump( string domainDN, string domainCn, string omitPath, string filename,string errLog)
		{
			InitTracing();

			IntPtr pErr = new IntPtr( 0 );
			int ret = 0;
			string errStr = ResourceStrings.GetString( -1403022411 );
			try
			{
				if (IntPtr.Size == 4)
				{
					ret = SaveADDument( domainDN, domainCn, omitPath, filename, errLog, out pErr );
				}
				else
					ret = SaveADDument_x64( domainDN, domainCn, omitPath, filename, errLog, out pErr );
			}
			finally
			{
				ptrToStr( ref pErr, ref errStr );
			}
			if (ret < 0)
				throw new System.Runtime.InteropServices.COMException( errStr, ret );
		}

		/// <summary>
		/// Has effect only if called before the first successful InitTracing; afterwards the new
		/// values are stored but never reach native code.
		/// </summary>
		public static void PrepareTracing( string path, string filename )
		{
			lock (locker)
			{
				tracingFileDir = path;
				tracingFilename = filename;
			}
		}

		/// <summary>
		/// Safe to call repeatedly; native tracing is started at most once per process, and the
		/// information traces before and after are written on every call.
		/// </summary>
		public static void InitTracing()
		{
			Trace.TraceInformation( ResourceStrings.GetString( -1403022528 ) );
			try
			{
				lock (locker)
				{
					// Without a prepared directory and file name nothing happens and the flag
					// stays false, so a later call after PrepareTracing can still start tracing.
					if (!tracingInitialized && 
						!string.IsNullOrEmpty( tracingFileDir ) &&
						!string.IsNullOrEmpty( tracingFilename ))
					{
						// Passes -1 as the options value to whichever import matches the process
						// bitness.
						if (IntPtr.Size == 4)
							ADDumperClass.InitTracing( tracingFileDir, tracingFilename, -1 );
						else
							ADDumperClass.InitTracing_x64( tracingFileDir, tracingFilename, -1 );

						// Set after the call, so if the import throws, for example
						// DllNotFoundException when the library cannot be loaded, the flag stays
						// false and the next call retries.
						tracingInitialized = true;
					}
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged as a warning and not rethrown, so the calling operation
				// continues without native tracing.
				Trace.TraceWarning( String.Format( ResourceStrings.GetString( -1403022487 ), e ) );
			}
			Trace.TraceInformation( ResourceStrings.GetString( -1403022478 ) );
		}
		/// <summary>
		/// Reads a native UTF-16 string and releases its buffer. If the pointer is zero, str keeps
		/// whatever default the caller put in it.
		/// </summary>
		private static void ptrToStr( ref IntPtr ptrStr, ref string str )
		{
			if (ptrStr != IntPtr.Zero)
			{
				// A null str is left null, yet the buffer is still freed below.
				if (str != null)
					str = Marshal.PtrToStringUni( ptrStr );
				// Releases the buffer with Marshal.FreeHGlobal whether or not the text was copied.
				Marshal.FreeHGlobal( ptrStr );
			}
		}
    }
}
