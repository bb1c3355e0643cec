/*
 * Holds the parsed parameters of an activity command, including the Azure AD configuration and a
 * batch size that defaults to 1000.
 */
using System;
using Ellavan.O365.AzureActivityDataProvider.Teams;
using Ellavan.O365.AzureAd;

namespace Ellavan.O365.AzureActivityDataProvider.CoreTransport
{
	public class CommandParametersContainer
	{
		private int _batchSize = 1000;

		public TeamsCommonCookie Cookie { get; set; }

		public Guid MonitoringPlan { get; set; }

		public Guid ScopeId { get; set; }

		public int BatchSize
		{
			get { return _batchSize; }
			set
			{
				_batchSize = value;
				// Zero or negative values reset the batch size to 1000, so it always stays
				// positive.
				if (value <= 0)
				{
					_batchSize = 1000;
				}
			}
		}

		public AzureAdSettings Configuration { get; set; }

		public DateTime From { get; set; }
	}
}
