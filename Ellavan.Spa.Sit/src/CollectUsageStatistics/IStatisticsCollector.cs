namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
	public interface IStatisticsCollector
	{
		CollectStatisticsState CollectState { get; }

		/// <summary>
		/// Start async process on collect usage statistics
		/// </summary>
		void StartCollect();
		
		SPAUsageStatistics GetCollectedStatistics();

		void CancelCollect();

		/// <summary>
		/// True only when a collection has completed; canceled or failed runs never report
		/// finished.
		/// </summary>
		bool IsCollectFinished();
	}
}
