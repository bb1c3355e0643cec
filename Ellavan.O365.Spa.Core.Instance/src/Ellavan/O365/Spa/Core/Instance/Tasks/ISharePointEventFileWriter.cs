/*
 * Adds, to the event writer contract, access to a file data set writer of TEvent records.
 */
using Ellavan.O365.Spa.Core.Audit;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core.Instance.Tasks
{
	public interface ISharePointEventFileWriter<TEvent, TCustomEvent> : ISharePointEventWriter<TEvent, TCustomEvent>
	{
		IFileDataSetWriter<TEvent> EventFileWriter { get; }
	}
}
