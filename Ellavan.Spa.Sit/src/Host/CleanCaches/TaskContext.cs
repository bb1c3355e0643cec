/*
 * Holds the keys under which the cache-cleaning steps report status; each key is set through
 * nameof, so it always equals its property's name.
 */
namespace Ellavan.Spa.Sit.Host.CleanCaches
{
	internal static class TaskContext
	{
		private static readonly string _cleanImpesonationCache = nameof(CleanImpesonationCache);
		public static string CleanImpesonationCache
		{
			get { return _cleanImpesonationCache; }
		}

		private static readonly string _cleanCollectionDataCache = nameof(CleanCollectionDataCache);
		public static string CleanCollectionDataCache
		{
			get { return _cleanCollectionDataCache; }
		}
	}
}
