/*
 * Holds the status key used for per-container session deletions.
 */
namespace Ellavan.Spa.Sit.Host.CleanSessions
{
	public static class TaskContext
	{
		private static readonly string _cleanStorage = nameof(CleanStorage);
		public static string CleanStorage
		{
			get { return _cleanStorage; }
		}
	}
}
