/*
 * Extends container sessions with a catalog of sessions keyed by DateTime, and two named sessions:
 * the zero session and the database session.
 */
using System;
using Ellavan.Spa.Common.Sit.Catalog.Session;

namespace Ellavan.Spa.Common.Sit.Catalog.ContainerSessions
{
	internal interface IContainerSessionsExtended : IContainerSessions, ICatalog<DateTime, ISession>
	{
		ISession ZeroSession
		{
			get;
		}

		ISession DatabaseSession
		{
			get;
		}
	}
}
