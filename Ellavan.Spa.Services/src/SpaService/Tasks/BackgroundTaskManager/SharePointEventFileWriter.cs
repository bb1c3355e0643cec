namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
	using Ellavan.Spa.Common.Data;
	using Ellavan.Spa.Core.Audit;

    internal class SharePointEventFileWriter<TEvent, TCustomEvent> :
		ISharePointEventFileWriter<TEvent, TCustomEvent>, ISharePointEventWriter<TEvent, TCustomEvent>
	{
		private IEventCacheManager<TEvent, TCustomEvent> cache;

		private IFileDataSetWriter<TEvent> eventFileWriter;

		public IDataSetWriter<TEvent> EventWriter => this.EventFileWriter;

        public IEventCacheManager<TEvent, TCustomEvent> Cache
		{
			get => this.cache;
			set => this.cache = value;
		}

		public IFileDataSetWriter<TEvent> EventFileWriter
		{
			get => this.eventFileWriter;
			set => this.eventFileWriter = value;
		}
	}
}
