/*
 * Event data for a state-in-time session: the container id and the session info, both set at
 * construction and exposed read-only.
 */
using Ellavan.Common;
using System;




namespace Ellavan.O365.AzureAd.StateInTime
{
	internal class DatabaseSessionEventArgs : EventArgs
	{
		private readonly StateInTimeSessionInfo session;

		private readonly Guid containerId;

		public Guid ContainerId
		{
			get
			{
				return this.containerId;
			}
		}

		public StateInTimeSessionInfo Session
		{
			get
			{
				return this.session;
			}
		}

		public DatabaseSessionEventArgs(Guid containerId, StateInTimeSessionInfo session) : base()
		{
			this.containerId = containerId;
			this.session = session;
		}
	}
}
