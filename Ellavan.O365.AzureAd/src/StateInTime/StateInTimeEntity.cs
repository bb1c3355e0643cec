/*
 * A database entity that carries its item; Item is set only inside this assembly.
 */
using Ellavan.Common.StateInTimeUpload;

namespace Ellavan.O365.AzureAd.StateInTime
{
	public class StateInTimeEntity : DatabaseEntity
	{
		public ItemEntity Item { get; internal set; }
	}
}
