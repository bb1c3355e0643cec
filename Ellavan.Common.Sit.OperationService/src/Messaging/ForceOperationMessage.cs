/*
 * Message asking for the operation named by Key to be forced; FileOperationForcer sends one for
 * each stored key.
 */
using System.Text;
using Ellavan.Common.Sit.OperationService.Keys;

namespace Ellavan.Common.Sit.OperationService.Messaging
{
	public class ForceOperationMessage : Message
	{
		private readonly OperationKey _key;

		public ForceOperationMessage(OperationKey key)
		{
			this._key = key;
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
			// The text ends with ", }", since the trailing separator is kept.
			return new StringBuilder(nameof(ForceOperationMessage))
				.Append(" {")
				.Append(nameof(this.Key)).Append(" = ").Append(this.Key).Append(", ")
				.Append('}')
				.ToString();
		}
	}
}
