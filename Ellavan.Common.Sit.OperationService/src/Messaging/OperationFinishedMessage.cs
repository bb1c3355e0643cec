/*
 * Message reporting that the operation named by Key finished with the given OperationResult; both
 * values are kept exactly as passed.
 */
using System.Text;
using Ellavan.Common.Sit.OperationService.Keys;

namespace Ellavan.Common.Sit.OperationService.Messaging
{
	public class OperationFinishedMessage : Message
	{
		private readonly OperationResult _result;

		private readonly OperationKey _key;

		public OperationFinishedMessage(OperationResult result, OperationKey key)
		{
			this._result = result;
			this._key = key;
		}

		public OperationResult Result
		{
			get
			{
				return this._result;
			}
		}

		public OperationKey Key
		{
			get
			{
				return this._key;
			}
		}

		public override string ToString()
		{
			// Result comes before Key, each followed by ", ", so the text ends with ", }".
			return new StringBuilder(nameof(OperationFinishedMessage))
				.Append(" {")
				.Append(nameof(this.Result)).Append(" = ").Append(this.Result).Append(", ")
				.Append(nameof(this.Key)).Append(" = ").Append(this.Key).Append(", ")
				.Append('}')
				.ToString();
		}
	}
}
