/*
 * Turns a transport command's parameters into a CommonCommand, matching parameter names with an
 * ordinal, case-insensitive comparison. It uses the same lookup ids as the client for plan, scope,
 * cookie and batch size.
 */
using System;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Messaging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Text;

namespace Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport
{
	public class CommandParametersReader
	{
		public CommonCommand Read(Command command)
		{
			var commonCommand = Create(command);
			var iterator = command.Parameters.GetEnumerator();
			try
			{
				while (iterator.MoveNext())
				{
					var commandParameter = iterator.Current;
					// Unknown names are skipped, and a repeated name overwrites the earlier value.
					// A malformed Guid or number throws from the Guid constructor or
					// Convert.ToInt32.
					if (commandParameter.Name.EqualsOrdinalIgnoreCase(AttributeNames.Lookup2(470877191)))
					{
						commonCommand.MonitoringPlan = new Guid(commandParameter.Value.ToString());
						continue;
					}

					if (commandParameter.Name.EqualsOrdinalIgnoreCase(AttributeNames.Lookup2(470877247)))
					{
						commonCommand.ScopeItem = new Guid(commandParameter.Value.ToString());
						continue;
					}

					if (commandParameter.Name.EqualsOrdinalIgnoreCase(AttributeNames.Lookup2(470877200)))
					{
						var cookie = commandParameter.Value.ToString().HexStringToByteArray();
						commonCommand.Cookie = cookie;
						continue;
					}

					if (commandParameter.Name.EqualsOrdinalIgnoreCase(AttributeNames.Lookup2(470877280)))
					{
						commonCommand.BatchSize = Convert.ToInt32(commandParameter.Value);
					}
				}
			}
			finally
			{
				((IDisposable)iterator)?.Dispose();
			}

			return commonCommand;
		}

		/// <summary>
		/// Subclasses can override this to return a derived command that Read then fills.
		/// </summary>
		protected virtual CommonCommand Create(Command command)
		{
			return new CommonCommand();
		}
	}
}
