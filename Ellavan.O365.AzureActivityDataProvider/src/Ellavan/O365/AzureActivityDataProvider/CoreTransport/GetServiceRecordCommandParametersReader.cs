/*
 * Turns a command's parameter list into a ServiceRecordParametersContainer. It matches names
 * case-insensitively against GeneralConstants names and ignores unknown ones. Parameters missing
 * from the command keep their defaults, such as Guid.Empty ids, a BatchSize of zero and a default
 * From.
 */
using System;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureActivityDataProvider.Teams;

namespace Ellavan.O365.AzureActivityDataProvider.CoreTransport
{
	public class GetServiceRecordCommandParametersReader
	{
		private readonly int _batchSize = 1000;

		public ServiceRecordParametersContainer ReadCommandParameters(Command command)
		{
			CommandParameter parameter;
			var parameters = new ServiceRecordParametersContainer();

			foreach (CommandParameter commandParameter in command.Parameters)
			{
				parameter = commandParameter;
				if (parameter.Name.EqualsOrdinalIgnoreCase(GeneralConstants.AttribNameScopeId))
				{
					// Guid.Parse throws on a malformed id, so a bad scope or monitoring plan fails
					// the whole command.
					parameters.ScopeId = Guid.Parse(parameter.Value.ToString());
				}
				else if (parameter.Name.EqualsOrdinalIgnoreCase(GeneralConstants.AttribNameRequestCookie))
				{
					parameters.Cookie = TeamsCommonCookie.Deserialize(parameter.Value.ToString());
				}
				else if (parameter.Name.EqualsOrdinalIgnoreCase(GeneralConstants.AttribNameMonitoringPlan))
				{
					parameters.MonitoringPlan = Guid.Parse(parameter.Value.ToString());
				}
				else if (parameter.Name.EqualsOrdinalIgnoreCase(GeneralConstants.AttribNameBatchSize))
				{
					int batchSize = Convert.ToInt32(parameter.Value);
					// A zero or negative batch size becomes 1000; for example, -5 yields 1000.
					parameters.BatchSize = (batchSize <= 0) ? _batchSize : batchSize;
				}
				else if (parameter.Name.EqualsOrdinalIgnoreCase(GeneralConstants.AttribNameFrom))
				{
					DateTime from;
					// An unparseable From value is skipped, and From keeps its earlier value.
					if (DateTimeFunctions.TryParceIso8601String(parameter.Value.ToString(), out from))
					{
						parameters.From = from;
					}
				}
			}

			return parameters;
		}
	}
}
