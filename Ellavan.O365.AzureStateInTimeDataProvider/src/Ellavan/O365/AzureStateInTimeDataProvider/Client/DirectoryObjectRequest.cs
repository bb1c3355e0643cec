/*
 * Adds the session timestamp that SendRequest sends as UTC ISO 8601 on first requests.
 */
using System;

namespace Ellavan.O365.AzureStateInTimeDataProvider.Client
{
	public class DirectoryObjectRequest : AzureStateInTimeRequest
	{
		private DateTime sessionTimestamp;

		public DateTime SessionTimestamp
		{
			get
			{
				return sessionTimestamp;
			}
			set
			{
				sessionTimestamp = value;
			}
		}
	}
}
