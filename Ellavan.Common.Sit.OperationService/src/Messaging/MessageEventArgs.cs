/*
 * Event data pairing a Message with the OperationKey it concerns; both are stored as given, null
 * included.
 */
using System;

namespace Ellavan.Common.Sit.OperationService.Messaging
{
	using Ellavan.Common.Sit.OperationService.Keys;

	public class MessageEventArgs : EventArgs
	{
		private readonly Message _message;

		private readonly OperationKey _key;

		public MessageEventArgs(Message message, OperationKey key)
		{
			this._message = message;
			this._key = key;
		}

		public Message Message
		{
			get
			{
				return this._message;
			}
		}

		public OperationKey Key
		{
			get
			{
				return this._key;
			}
		}
	}
}
