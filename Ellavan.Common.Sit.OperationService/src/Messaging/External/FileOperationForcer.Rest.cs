namespace Ellavan.Common.Sit.OperationService.Messaging.External
{
	/// <summary>
	/// The IService half of FileOperationForcer: Start watches the request file (and handles what
	/// it already holds), Stop stops watching. Calling either twice does nothing more.
	/// </summary>
	public partial class FileOperationForcer
	{
		public void Start()
		{
			if (this._isStarted)
			{
				return;
			}

			this.SubscribeOnFileSystemEvents();
			this._isStarted = true;
		}

		public void Stop()
		{
			if (!this._isStarted)
			{
				return;
			}

			this.UnsubscribeFromFileSystemEvents();
			this._isStarted = false;
		}
	}
}
