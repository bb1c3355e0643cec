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
		GetHistoricalSessions
	}
}
