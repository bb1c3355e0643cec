/*
 * Turns plain error and warning messages into Event records and passes them to an event listener
 * unless an omit list filters them out. The public methods cover three scopes (general, per
 * container and per item), each in an error and a warning form, and all of them go through
 * DispatchEvent. The scope decides which LorveraEventId is used and how ManagedObject and Target
 * are filled. SqlaEventId is always Unknown, TaskId is always empty, and the message is the only
 * parameter.
 */
using System.Diagnostics;
using Ellavan.Common.Sit.Status.EventViewer;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ErrorReporting.Common;

namespace Ellavan.SQLA.Sit.Common;

public class SitEventWriter : ISitEventWriter
{
	/// <summary>
	/// Target for the general and container methods, which have no item name; the item methods put
	/// iName here instead.
	/// </summary>
	private static readonly string defaultTarget = FormatStrings.alm(1048361963);

	private readonly IEventListener eventListener;

	private readonly IEventOmitList omitList;

	public SitEventWriter(IEventListener eventListener, IEventOmitList omitList)
	{
		this.eventListener = eventListener;
		this.omitList = omitList;
	}

	/// <summary>
	/// General scope leaves ManagedObject empty and uses the default target; the returned bool is
	/// DispatchEvent's result, which is false when the omit list drops the event.
	/// </summary>
	public bool AddCommonError(string message)
	{
		Event eventObject = new Event
		{
			LorveraEventId = LorveraEventId.EmptyItems,
			SqlaEventId = SqlaEventId.Unknown,
			Type = EventType.Error,
			ManagedObject = string.Empty,
			Target = defaultTarget,
			TaskId = string.Empty,
			Parameters = new string[1] { message }
		};
		return DispatchEvent(eventObject);
	}

	public bool AddCommonWarning(string message)
	{
		Event eventObject = new Event
		{
			LorveraEventId = LorveraEventId.EmptyItemsText,
			SqlaEventId = SqlaEventId.Unknown,
			Type = EventType.Warning,
			ManagedObject = string.Empty,
			Target = defaultTarget,
			TaskId = string.Empty,
			Parameters = new string[1] { message }
		};
		return DispatchEvent(eventObject);
	}

	/// <summary>
	/// Container scope puts cName in ManagedObject and keeps the default Target.
	/// </summary>
	public bool AddContainerError(string cName, string message)
	{
		Event eventObject = new Event
		{
			LorveraEventId = LorveraEventId.EmptyItemsInContainer,
			SqlaEventId = SqlaEventId.Unknown,
			Type = EventType.Error,
			ManagedObject = cName,
			Target = defaultTarget,
			TaskId = string.Empty,
			Parameters = new string[1] { message }
		};
		return DispatchEvent(eventObject);
	}

	public bool AddContainerWarning(string cName, string message)
	{
		Event eventObject = new Event
		{
			LorveraEventId = LorveraEventId.EmptyItemsInContainerText,
			SqlaEventId = SqlaEventId.Unknown,
			Type = EventType.Warning,
			ManagedObject = cName,
			Target = defaultTarget,
			TaskId = string.Empty,
			Parameters = new string[1] { message }
		};
		return DispatchEvent(eventObject);
	}

	/// <summary>
	/// Item scope puts cName in ManagedObject and replaces the default Target with iName.
	/// </summary>
	public bool AddItemError(string iName, string cName, string message)
	{
		Event eventObject = new Event
		{
			LorveraEventId = LorveraEventId.EmptyItem,
			SqlaEventId = SqlaEventId.Unknown,
			Type = EventType.Error,
			ManagedObject = cName,
			Target = iName,
			TaskId = string.Empty,
			Parameters = new string[1] { message }
		};
		return DispatchEvent(eventObject);
	}

	public bool AddItemWarning(string iName, string cName, string message)
	{
		Event eventObject = new Event
		{
			LorveraEventId = LorveraEventId.EmptyItemText,
			SqlaEventId = SqlaEventId.Unknown,
			Type = EventType.Warning,
			ManagedObject = cName,
			Target = iName,
			TaskId = string.Empty,
			Parameters = new string[1] { message }
		};
		return DispatchEvent(eventObject);
	}

	/// <summary>
	/// The omit check runs before the write, so an omitted event never reaches the listener; both
	/// outcomes are traced, and the result tells the caller whether the event was written.
	/// </summary>
	private bool DispatchEvent(Event eventObject)
	{
		if (omitList.IsOmitted(eventObject))
		{
			Trace.TraceInformation(string.Format(FormatStrings.alm(1048361916), eventObject));
			return false;
		}
		eventListener.WriteEvent(eventObject);
		Trace.TraceInformation(string.Format(FormatStrings.alm(1048361861), eventObject));
		return true;
	}
}
