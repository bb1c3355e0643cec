/*
 * Disposable session manager: read the zero session's date and the available sessions, delete
 * either the zero session or one given session, rename sessions.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
	public interface IConfSessionManager : IDisposable
	{
		int DeadlockPriority { get; set; }

		DateTime GetZeroSessionDateTime();

		IEnumerable<IConfRepSession> GetAvailableSessionCollection();

		void DeleteZeroSession();

		void DeleteSession(IConfRepSession session);

		void UpdateSessionNames();
	}
}
