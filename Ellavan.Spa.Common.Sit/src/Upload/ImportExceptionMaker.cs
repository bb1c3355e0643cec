/*
 * Turns an import failure into a SitSessionImportException. Its localized message depends on the
 * exception's type and on whether the configured session is the zero session or a historical
 * session dated by its session time. CreateException picks one of four private overloads by
 * runtime type. Each overload formats a resource string with the current culture and wraps the
 * original exception as the inner exception. Site-collection cases use this assembly's resources,
 * while the farm-level and general cases use the SitLib Upload resources. IsZeroSession and
 * SessionDateTime are read on every call, not stored at construction.
 */
using System;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Spa.Common.Sit.Properties;

namespace Ellavan.Spa.Common.Sit.Upload
{
	internal class ImportExceptionMaker : IImportExceptionMaker
	{
		protected ImportSessionConfiguration isc;

		public ImportExceptionMaker(ImportSessionConfiguration configuration)
		{
			isc = configuration;
		}

		public SitSessionImportException CreateException(object source, string text, SeverityLevel severity, Exception exception)
		{
			SitSessionImportException result;
			// The type tests run in order, so an exception that matches more than one test takes
			// the first branch; any other exception gets the general message.
			if (exception is SnapshotSchemaViolationException)
			{
				result = CreateSessionException((SnapshotSchemaViolationException)exception);
			}
			else if (exception is SiteCollectionImportException)
			{
				result = CreateSessionException((SiteCollectionImportException)exception);
			}
			else if (exception is MissingParentException)
			{
				result = CreateSessionException((MissingParentException)exception);
			}
			else
			{
				result = CreateSessionException(exception);
			}
			return result;
		}

		private SitSessionImportException CreateSessionException(SnapshotSchemaViolationException ex)
		{
			string message;
			// There are four cases: site-collection level or farm level, each for either the zero
			// session or a historical session. Only the site-collection messages carry the URL.
			if (ex.IsScLevel)
			{
				if (isc.IsZeroSession)
				{
					message = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.LatestSnapshotInconsistencyAtSiteCollectionLevel, ex.SiteCollectionUrl);
				}
				else
				{
					// Historical messages show the session time converted to local time; in this
					// message the time comes before the URL.
					message = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.HistoricalSnapshotInconsistencyAtSiteCollectionLevel, isc.SessionDateTime.ToLocalTime(), ex.SiteCollectionUrl);
				}
			}
			else if (isc.IsZeroSession)
			{
				// The farm-level zero-session message is used as it stands, without formatting.
				message = global::Ellavan.Common.SitLib.Upload.Properties.Resources.LatestSnapshotInconsistencyAtFarmLevel;
			}
			else
			{
				message = string.Format(System.Globalization.CultureInfo.CurrentCulture, global::Ellavan.Common.SitLib.Upload.Properties.Resources.HistoricalSnapshotInconsistencyAtFarmLevel, isc.SessionDateTime.ToLocalTime());
			}
			return new SitSessionImportException(message, ex);
		}

		private SitSessionImportException CreateSessionException(SiteCollectionImportException ex)
		{
			string message;
			if (isc.IsZeroSession)
			{
				// Unlike the other site-collection cases, this message also includes the inner
				// exception's message.
				message = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ImportLatestErrorAtSiteCollectionLevel, ex.SiteCollectionUrl, ex.Message);
			}
			else
			{
				// Here the argument order is URL, then session time, then the inner message.
				message = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ImportHistoricalErrorAtSiteCollectionLevel, ex.SiteCollectionUrl, isc.SessionDateTime.ToLocalTime(), ex.Message);
			}
			return new SitSessionImportException(message, ex);
		}

		private SitSessionImportException CreateSessionException(MissingParentException ex)
		{
			string message;
			if (isc.IsZeroSession)
			{
				message = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.LatestSnapshotMissingObjectsAtSiteCollectionLevel, ex.SiteCollectionUrl);
			}
			else
			{
				message = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.HistoricalSnapshotMissingObjectsAtSiteCollectionLevel, isc.SessionDateTime.ToLocalTime(), ex.SiteCollectionUrl);
			}
			return new SitSessionImportException(message, ex);
		}

		private SitSessionImportException CreateSessionException(Exception ex)
		{
			string message;
			if (isc.IsZeroSession)
			{
				// The general case also includes the original exception's message, in both the
				// zero and historical forms.
				message = string.Format(System.Globalization.CultureInfo.CurrentCulture, global::Ellavan.Common.SitLib.Upload.Properties.Resources.ImportLatestError, ex.Message);
			}
			else
			{
				message = string.Format(System.Globalization.CultureInfo.CurrentCulture, global::Ellavan.Common.SitLib.Upload.Properties.Resources.ImportHistoricalError, isc.SessionDateTime.ToLocalTime(), ex.Message);
			}
			return new SitSessionImportException(message, ex);
		}
	}
}
