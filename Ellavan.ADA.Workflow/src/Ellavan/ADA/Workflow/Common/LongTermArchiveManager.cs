/*
 * Copies a snapshot file into another directory, optionally running the copy under impersonation
 * with the supplied credentials. CopyFiles compares the two directories and calls CopySnapshot,
 * which runs RetryFileHelper.CopyFileWithRetry through ImpersonatorInvoker with the Impersonator
 * property.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.SitLib.Management.Common.IO;

namespace Ellavan.ADA.Workflow.Common
{
	public class LongTermArchiveManager
	{
		private readonly bool _useCustomCredentials;
		private readonly string _userName;
		private readonly SecureString _userPassword;
		private readonly string _instanceId;
		private IImpersonator _impersonator;

		public LongTermArchiveManager(bool useCustomCredentials, string userName, SecureString userPassword, string instanceId)
		{
			_useCustomCredentials = useCustomCredentials;
			_userName = userName;
			_userPassword = userPassword;
			_instanceId = instanceId;
		}

		/// <summary>
		/// Created on first use only when custom credentials are enabled, then reused for later
		/// copies; otherwise it stays null.
		/// </summary>
		protected IImpersonator Impersonator
		{
			get
			{
				if (_impersonator == null && _useCustomCredentials)
				{
					_impersonator = ImpersonationFactory.CreateImpersonator(_userName, _userPassword, true);
				}

				return _impersonator;
			}
		}

		/// <summary>
		/// Directories are compared case-insensitively, so C:\Data\a.snp and c:\data\b.snp count as
		/// the same folder and no copy is made.
		/// </summary>
		public void CopyFiles(string sourcefilePath, string destinationFilePath)
		{
			var sourceDirectory = Path.GetDirectoryName(sourcefilePath);
			var destinationDirectory = Path.GetDirectoryName(destinationFilePath);
			if (!sourceDirectory.EqualsCaseInsensitive(destinationDirectory))
			{
				CopySnapshot(sourcefilePath, destinationFilePath);
			}
			else
			{
				Trace.TraceInformation(Resources.NLT_ARCHIVE_COPY_FILE_SKIPPED);
			}
		}

		/// <summary>
		/// Returns without copying on an empty path or a missing source file; copy errors are
		/// traced and rethrown to the caller.
		/// </summary>
		protected virtual void CopySnapshot(string sourcefilePath, string destinationFilePath)
		{
			if (string.IsNullOrEmpty(sourcefilePath) || !File.Exists(sourcefilePath) || string.IsNullOrEmpty(destinationFilePath))
			{
				return;
			}

			try
			{
				ImpersonatorInvoker.TryImpersonate(() => RetryFileHelper.CopyFileWithRetry(sourcefilePath, destinationFilePath), Impersonator);
			}
			catch (Exception ex)
			{
				Trace.TraceError(Resources.NLT_ARCHIVE_COPY_CRED_ERROR, ex);
				throw;
			}
		}
	}
}
