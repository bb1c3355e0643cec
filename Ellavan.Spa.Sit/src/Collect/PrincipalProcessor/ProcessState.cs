/*
 * Byte-sized states for principal processing; ResolveState flags combine, and Complete (0x07)
 * equals Object | Parent | Members.
 */
using System;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor
{
	[Flags]
	enum ResolveState : byte
	{
		None = 0x00,
		Object  = 0x01,
        Parent  = 0x02,
        Members = 0x04,
        Complete = 0x07
	}
	enum ProcessState : byte
	{
		InProgress,
		Saved,
		Error,
	}
}
