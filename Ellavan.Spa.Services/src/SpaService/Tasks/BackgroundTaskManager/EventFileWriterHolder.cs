namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
	using Ellavan.Spa.Common.Data;
	using Ellavan.SharePoint.Audit.Services.Interfaces;

	internal class EventFileWriterHolder
	{
		private IFileDataSetWriter<SharePoint.Audit.Services.Interfaces.Event> contentWriter;

		private IFileDataSetWriter<SecurityEvent> securityWriter;

		private ISharePointEventFileWriter<ViewEvent, CustomSharePointEvent> viewWriter;

		public EventFileWriterHolder(IFileDataSetWriter<SharePoint.Audit.Services.Interfaces.Event> contentWriter,
			IFileDataSetWriter<SecurityEvent> securityWriter, ISharePointEventFileWriter<ViewEvent, CustomSharePointEvent> viewWriter)
		{
			this.ViewWriter = viewWriter;
			this.SecurityWriter = securityWriter;
			this.ContentWriter = contentWriter;
		}

		public IFileDataSetWriter<SharePoint.Audit.Services.Interfaces.Event> ContentWriter
		{
			get => this.contentWriter;
			private set => this.contentWriter = value;
		}

		public IFileDataSetWriter<SecurityEvent> SecurityWriter
		{
			get => this.securityWriter;
			private set => this.securityWriter = value;
		}

		public ISharePointEventFileWriter<ViewEvent, CustomSharePointEvent> ViewWriter
		{
			get => this.viewWriter;
			private set => this.viewWriter = value;
		}
	}
}
