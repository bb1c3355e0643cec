/*
 * Lists, deletes and ages out the compressed logon event files kept in one directory given at
 * construction. Every method reads the directory afresh, and a missing directory yields an empty
 * list rather than an error.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Registry;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
	public class LogonEventsManager
	{
		private string directoryPath;

		public LogonEventsManager(string directoryPath)
		{
			this.directoryPath = directoryPath;
		}

		public string DirectoryPath
		{
			get { return directoryPath; }
		}

		public string[] GetLogonEventFiles()
		{
			return (Directory.Exists(DirectoryPath)) ? Directory.GetFiles(DirectoryPath, string.Format("*{0}", Constants.CompressExtension)) : new string[0];
		}
		
		/// <summary>
		/// Matches only names that start with the server name and an underscore and end in the
		/// compressed extension.
		/// </summary>
		public string[] GetLogonEventFiles(string server)
		{
			return (Directory.Exists(DirectoryPath)) ? Directory.GetFiles(this.DirectoryPath, string.Format("{0}_*{1}", server, Constants.CompressExtension)) : new string[0];
		}

		public void DeleteLogonEventFiles()
		{
			foreach ( var file in GetLogonEventFiles() )
			{
				try
				{
					File.Delete(file);
				}
				catch ( Exception ex )
				{
					Trace.TraceInformation("Can't delete file {0}, error {1}", file, ex);
				}
			}
		}

		public void PerformRetention(DateTime dateTimeUtc)
		{
			new EventFileRetentionPolicy(this.DirectoryPath, Constants.CompressExtension, dateTimeUtc).PerformRetention();
		}
	}
}
