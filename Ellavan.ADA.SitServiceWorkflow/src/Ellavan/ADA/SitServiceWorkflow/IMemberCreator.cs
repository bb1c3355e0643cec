/*
 * Builds BasicMember values from a property context, from a context plus a sidValue string, or
 * from an object GUID plus a sidValue string.
 */
using System;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.SitServiceWorkflow
{
	public interface IMemberCreator
	{
		BasicMember Create(IObjectPropertiesContext obj);
		BasicMember Create(IObjectPropertiesContext obj, string sidValue);
		BasicMember Create(Guid ObjectGuid, string sidValue);
	}
}
