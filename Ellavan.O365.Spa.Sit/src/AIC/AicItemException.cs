/*
 * Exception that names the HostItemKey it concerns, either keeping another exception in Ex or
 * carrying its own message.
 */
using Ellavan.Spa.Common.Core.Configurations;
using System;

namespace Ellavan.O365.Spa.Sit.AIC
{
	internal class AicItemException : Exception
	{
		private readonly HostItemKey _item;

		private readonly Exception _ex;

		public HostItemKey Item => _item;

		public Exception Ex => _ex;

		public AicItemException(HostItemKey item, Exception ex)
		{
			_item = item;
			_ex = ex;
		}

		public AicItemException(HostItemKey item, string message)
			: base(message)
		{
			_item = item;
		}
	}
}
