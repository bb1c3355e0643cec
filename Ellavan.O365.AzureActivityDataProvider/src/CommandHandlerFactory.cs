/*
 * Maps command names, compared ignoring case, to factories that build a new handler on each
 * request. The map is filled once in the constructor. Both creation methods reject a name that is
 * not in the map with an ArgumentException before doing anything else.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Messaging;
using Ellavan.O365.AzureActivityDataProvider.CoreTransport;


internal sealed class CommandHandlerFactory : Ellavan.Common.Messaging.CommandHandlerCreator
{
	/// <summary>
	/// Keys are compared ordinally ignoring case, so "itemduplicates" finds the same entry as
	/// "ItemDuplicates". Each value builds a fresh handler every time it is invoked.
	/// </summary>
	private readonly Dictionary<string, Func<Ellavan.Common.Messaging.CommandHandler>> mapping = new Dictionary<string, Func<Ellavan.Common.Messaging.CommandHandler>>(StringComparer.OrdinalIgnoreCase);

	
	public CommandHandlerFactory()
	{
		MapHandlers();
	}
	
	private void MapHandlers()
	{
		MapCommandHandlers();
	}
	
	private void MapCommandHandlers()
	{
		// Dictionary.Add throws on a duplicate key, including one that differs only in case, so a
		// repeated name breaks construction.
		mapping.Add("CollectTeamsChanges", () => new AzureActivityCommandHandler());
		mapping.Add("GetTeamsChanges", () => new AzureAdChangeCommandHandler());
		mapping.Add(CommandGetServiceRecords.CommandText, () => new CommandGetServiceRecordsProcessor());
		mapping.Add("ItemDuplicates", () => new ItemDuplicatesCommandHandler());
	}
	
	public override Ellavan.Common.Messaging.CommandHandler CreateCommandHandler(Ellavan.Common.Messaging.Command command)
	{
		Func<Ellavan.Common.Messaging.CommandHandler> handlerFactory;
		
		if (!mapping.TryGetValue(command.Name, out handlerFactory))
		{
			ThrowNotSupportedCommand(command);
		}
		return handlerFactory();
	}
	
	public override Ellavan.Common.Messaging.Response CreateResponseHandler(Ellavan.Common.Messaging.Command command)
	{
		Func<Ellavan.Common.Messaging.CommandHandler> handlerFactory;
		
		if (!mapping.TryGetValue(command.Name, out handlerFactory))
		{
			ThrowNotSupportedCommand(command);
		}
		// Only the name check happens here; the response itself comes from the base
		// implementation.
		return base.CreateResponseHandler(command);
	}
	
	private void ThrowNotSupportedCommand(Ellavan.Common.Messaging.Command command)
	{
		throw new ArgumentException("Not supported command: " + command.Name);
	}
}
