// The disposal of the two configuration providers, missing from the tree: both keep a disposed flag
// that their members check and nothing set (the holders are disposable, 170's service host disposes
// the one it is handed).
namespace Ellavan.Spa.Common.Sit.Config.Provider
{
	internal partial class ConfigurationProvider
	{
		public void Dispose()
		{
			if (this.disposed)
			{
				return;
			}
			this.DisposeNodes();
			this.disposed = true;
		}
	}

	internal partial class ConfigurationProviderInitializationEventDecorator
	{
		public void Dispose()
		{
			if (this.disposed)
			{
				return;
			}
			this.disposed = true;
			this.configurationProvider.Dispose();
			this.initializationEvent.Dispose();
		}
	}
}
