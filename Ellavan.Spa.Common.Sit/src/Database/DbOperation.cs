namespace Ellavan.Spa.Common.Sit.Database
{
	/// <summary>
	/// Database operations. Values follow declaration order, from 0 to 9.
	/// </summary>
	public enum DbOperation
	{
		GetZeroSessionExists,
		GetZeroSessionDateTime,
		GetExistingHistoricalSession,
		UploadZeroSession,
		UploadHistoricalSession,
		DeleteHistoricalSession,
		UploadAicSession,
		DeleteAicHosts,
		Optimize,
		Validate,
		GetHistoricalSessions,
		/// <summary>A session import as a whole (the SharePoint Online container locks it instance-wide, 126).</summary>
		SessionImport,
		/// <summary>126's DatabaseFacade's name for DeleteAicHosts.</summary>
		DeleteAicAicHost = DeleteAicHosts
	}
}
