/*
 * Supplies fixed timeout values, 600 for the connection and 1800 for operations. They are set at
 * field initialization and have no setters, so every instance returns the same values.
 */
namespace Ellavan.Common.StateInTimeUpload
{
	public class ConnectionTimeoutSettings : IDatabaseTimeout
	{
		private readonly int _connectionTimeout = 600;
		private readonly int _operationTimeout = 1800;
		public ConnectionTimeoutSettings()
		{
		}

		public int ConnectionTimeout
		{
			get
			{
				return this._connectionTimeout;
			}
		}

		public int OperationTimeout
		{
			get
			{
				return this._operationTimeout;
			}
		}
	}
}
