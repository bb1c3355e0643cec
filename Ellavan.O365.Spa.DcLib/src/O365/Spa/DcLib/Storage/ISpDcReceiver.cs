/*
 * Public contract of the receiver: receiving, classifying, health reporting by ErrorTarget and
 * disposal, plus the error event and settings refresh.
 */
using System;
using Ellavan.Common.DcLib;
using Ellavan.O365.Spa.DcLib.Core;

namespace Ellavan.O365.Spa.DcLib.Storage
{
	public interface ISpDcReceiver : IDcReceiver, IDocumentClassifier<ISpDocumentQuery>, IDcReceiverHealthProvider<ErrorTarget>, IDisposable
	{
		event DcReceiveErrorEventHandler DcReceiveErrorEvent;

		void UpdateSettings(SpDcReceiverSettings settings);
	}
}
