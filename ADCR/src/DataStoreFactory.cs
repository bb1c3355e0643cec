/*
 * Builds an IEventSource: an ObjectStore when given no arguments, or a StartupForm for a domain
 * and owner window.
 */
using System.Windows.Forms;

internal static class DataStoreFactory
{
	public static IEventSource<T> Create<T>()
	{
		return new ObjectStore<T>();
	}

	public static IEventSource<T> Create<T>(string strDomainDC, string strDomainName, IWin32Window ownerForm)
	{
		return new StartupForm<T>(strDomainDC, strDomainName, ownerForm);
	}
}
