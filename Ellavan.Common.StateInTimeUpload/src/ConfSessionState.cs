/*
 * Carries one managed object's session data through two session interfaces; every property starts
 * at a set default (empty strings, DateTime.MinValue, zeros, false), so an unfilled instance has
 * no null strings.
 */
using Ellavan.Common;
using Ellavan.Common.StateInTimeUpload;
using System;


#pragma warning disable ASPARTOF_INLINE2 // Disable __AsParameterGetInlined2 warnings in this file


internal sealed class ConfSessionState : IManagedObjectConfSession, IConfRepSession
{
	#region IManagedObjectConfSession interface

	public string ManagedObject { get; set; } = string.Empty;
	public string ManagedObjectId { get; set; } = string.Empty;
	public DateTime SessionDate { get; set; } = DateTime.MinValue;
	public int ProductId { get; set; } = 0;
	public long SessionId { get; set; } = 0;
	public bool ZeroSession { get; set; } = false;

	#endregion
}
