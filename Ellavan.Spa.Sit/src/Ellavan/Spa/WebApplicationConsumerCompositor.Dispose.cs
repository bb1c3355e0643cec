namespace Ellavan.Spa.Sit.Snapshot.Adapter
{
	/// <summary>
	/// The other half of this partial class is lost; its Dispose is written from DisposeCommonConsumer
	/// and ThrowIfDisposed.
	/// </summary>
	internal partial class WebApplicationConsumerCompositor
	{
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			DisposeCommonConsumer();
			_isDisposed = true;
		}
	}
}
