/*
 * Wraps native component handles for managed callers and exposes an email notification client over
 * native entry points. ComponentBaseHandleHolder keeps its own duplicate of the handle it is
 * given, and derived wrappers reach native code through GetHandle. EmailNotificationClient
 * forwards each call to a matching export of InteropAPI.dll, passing its handle plus the handles
 * of any node arguments. Each native call returns an integer status that is converted to Hrx and
 * discarded, so error reporting rests on that conversion.
 */
using System;
using System.Runtime.InteropServices;

using Ellavan.AuditCore;
using Ellavan.AuditCore.Internal;
using Ellavan.Interop.Components;
using Ellavan.Interop.Interfaces;

namespace Ellavan.Interop.Components
{
    /// <summary>
    /// Base for the wrappers in these files; disposing a holder releases only its own duplicate,
    /// not the handle that was passed to the constructor.
    /// </summary>
    public class ComponentBaseHandleHolder : System.IDisposable, IComponentHandleHolder
	{
		private readonly ComponentBaseHandle baseHandle;

		public ComponentBaseHandleHolder(ComponentBaseHandle handle)
		{
			// The holder owns and later disposes this duplicate, so the caller's handle remains
			// the caller's to release.
			baseHandle = handle.Duplicate();
		}

		public void Dispose()
		{
			baseHandle.Dispose();
		}

		public Ellavan.AuditCore.Internal.ComponentBaseHandle GetHandle()
		{
			// For a closed or invalid handle, a fixed negative status is converted to Hrx, the
			// same conversion every native result passes through, before the handle is returned.
			if (baseHandle.IsClosed || baseHandle.IsInvalid)
				_ = (Hrx)(-2147483643);

			return baseHandle;
		}
	}
}

/// <summary>
/// P/Invoke declarations for the email notification exports; each uses stdcall and Unicode strings,
/// returns a status code, and delivers any result through an out parameter.
/// </summary>
internal static class EmailNotificationNative
{
	[DllImport("InteropAPI.dll", EntryPoint = "EmailNotification_IEmailNotificationClient_MaxChangesPerProcessingChunk", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern int EmailNotification_IEmailNotificationClient_MaxChangesPerProcessingChunk([In] ComponentBaseHandle handle, out uint maxChanges);

	[DllImport("InteropAPI.dll", EntryPoint = "EmailNotification_IEmailNotificationClient_SetEmailSendingOptions", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern int EmailNotification_IEmailNotificationClient_SetEmailSendingOptions([In] ComponentBaseHandle handle, [In] ACNodeHandle globalSettings, [In] ACNodeHandle configurations);

	[DllImport("InteropAPI.dll", EntryPoint = "EmailNotification_IEmailNotificationClient_ReadEmailsFromConfigServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern int EmailNotification_IEmailNotificationClient_ReadEmailsFromConfigServer([In] ComponentBaseHandle handle);

	[DllImport("InteropAPI.dll", EntryPoint = "EmailNotification_IEmailNotificationClient_AddEmails", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern int EmailNotification_IEmailNotificationClient_AddEmails([In] ComponentBaseHandle handle, [In] ACNodeHandle emailNotifications);

	[DllImport("InteropAPI.dll", EntryPoint = "EmailNotification_IEmailNotificationClient_AddChanges", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern int EmailNotification_IEmailNotificationClient_AddChanges([In] ComponentBaseHandle handle, [In] ACNodeHandle changeCommands);

	[DllImport("InteropAPI.dll", EntryPoint = "EmailNotification_IEmailNotificationClient_Send", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern int EmailNotification_IEmailNotificationClient_Send([In] ComponentBaseHandle handle, out ACNodeHandle sendingResult);

	[DllImport("InteropAPI.dll", EntryPoint = "EmailNotification_IEmailNotificationClient_SendAsync", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern int EmailNotification_IEmailNotificationClient_SendAsync([In] ComponentBaseHandle handle, out ACNodeHandle sendingResult);

	[DllImport("InteropAPI.dll", EntryPoint = "EmailNotification_IEmailNotificationClient_Clear", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
	public static extern int EmailNotification_IEmailNotificationClient_Clear([In] ComponentBaseHandle handle);
}

internal sealed class EmailNotificationClient : ComponentBaseHandleHolder, IEmailNotificationClient
{
	public EmailNotificationClient(ComponentBaseHandle handle)
		: base(handle)
	{
	}

	public UInt32 MaxChangesPerProcessingChunk()
	{
		uint rValue = 0;
		// rValue holds whatever the native call writes to its out parameter, and the status is
		// converted before that value is returned.
		_ = (Hrx)EmailNotificationNative.EmailNotification_IEmailNotificationClient_MaxChangesPerProcessingChunk(GetHandle(), out rValue);
		return rValue;
	}
	
	public void SetEmailSendingOptions(IACNode globalSettings, IACNode configurations)
	{
		_ = (Hrx)EmailNotificationNative.EmailNotification_IEmailNotificationClient_SetEmailSendingOptions(GetHandle(), NodeUtils.GetHandle(globalSettings), NodeUtils.GetHandle(configurations));
	}
	
	public void ReadEmailsFromConfigServer()
	{
		_ = (Hrx)EmailNotificationNative.EmailNotification_IEmailNotificationClient_ReadEmailsFromConfigServer(GetHandle());
	}
				
	public void AddEmails(IACNode emailNotifications)
	{
		// NodeUtils.GetHandle supplies the native handle of the managed node; the node is not
		// disposed here and stays with the caller.
		_ = (Hrx)EmailNotificationNative.EmailNotification_IEmailNotificationClient_AddEmails(GetHandle(), NodeUtils.GetHandle(emailNotifications));
	}
	
	public void AddChanges(IACNode changeCommands)
	{
		_ = (Hrx)EmailNotificationNative.EmailNotification_IEmailNotificationClient_AddChanges(GetHandle(), NodeUtils.GetHandle(changeCommands));
	}
			
	/// <summary>
	/// Both send variants receive a node handle from native code and wrap it with
	/// ACNodeFactory.MakeNodeWrap, flag set to true; the resulting IACNode is disposable, so the
	/// caller should dispose sendingResult.
	/// </summary>
	public void Send(out IACNode sendingResult)
	{
		ACNodeHandle outVar_sendingResult;
		_ = (Hrx)EmailNotificationNative.EmailNotification_IEmailNotificationClient_Send(GetHandle(), out outVar_sendingResult);
		sendingResult = ACNodeFactory.MakeNodeWrap(outVar_sendingResult, true);
	}
	
	public void SendAsync(out IACNode sendingResult)
	{
		ACNodeHandle outVar_sendingResult;
		_ = (Hrx)EmailNotificationNative.EmailNotification_IEmailNotificationClient_SendAsync(GetHandle(), out outVar_sendingResult);
		sendingResult = ACNodeFactory.MakeNodeWrap(outVar_sendingResult, true);
	}
	
	public void Clear()
	{
		_ = (Hrx)EmailNotificationNative.EmailNotification_IEmailNotificationClient_Clear(GetHandle());
	}
}
