/*
 * Impersonates through an inner Impersonator, first logging on interactively and retrying with
 * NEW_CREDENTIALS when LogonUser fails. The inner instance exists only between Impersonate and
 * Undo, and ImpersonateContext creates it on demand.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.Services.Native;

namespace Ellavan.Common.Services.Impersonation
{
	public class NetworkImpersonator : IImpersonator
	{
		//-----------------------------------------------------------
		// Private Data Members -------------------------------------
		private Impersonator _impersonator;

		private string _domain;
		private string _username;
		private string _password;

		//-----------------------------------------------------------
		// Ctors ----------------------------------------------------
		public NetworkImpersonator(string domain, string userName, string password)
		{
			_domain = domain;
			_username = userName;
			_password = password;
		}

		//-----------------------------------------------------------
		// IImpersonator Interface Implementation -------------------
		public IImpersonationContext ImpersonateContext()
		{
			// Calling Impersonate here also impersonates the current thread, which stays in effect
			// until Undo.
			if (_impersonator == null)
			{
				Impersonate();
			}

			return _impersonator.ImpersonateContext();
		}

		public void Impersonate()
		{
			// Drops any earlier inner impersonator, so each call starts with a fresh logon.
			Undo();

            Trace.TraceInformation("LogonType: {0} (NEW_CREDENTIALS is not supported by Windows API LogonUser)",
                NativeApi.LogonType.LOGON32_LOGON_INTERACTIVE);

		    try
		    {
                _impersonator =
	                new Impersonator(_domain, _username, _password, NativeApi.LogonType.LOGON32_LOGON_INTERACTIVE);
                _impersonator.Impersonate();
            }
		    catch (ApplicationException ex)
		    {
                Trace.TraceInformation("Impersonation was faild. Exception: {0}", ex);

                Trace.TraceInformation("LogonType: {0} (NEW_CREDENTIALS is not supported by Windows API LogonUser)",
                    NativeApi.LogonType.LOGON32_LOGON_NEW_CREDENTIALS);
                // The failed attempt's Impersonator is replaced without Undo; its logon threw, so
                // its _token was never set.
                _impersonator = new Impersonator(_domain, _username, _password, NativeApi.LogonType.LOGON32_LOGON_NEW_CREDENTIALS);
                _impersonator.Impersonate();
		    }
		}

		public void Undo()
		{
			if (_impersonator != null)
			{
				_impersonator.Undo();
				_impersonator = null;
			}
		}

		public void Dispose()
		{
			Undo();
		}
		//-----------------------------------------------------------
	}
}
