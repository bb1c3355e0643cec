/*
 * Keeps the content, security and view event writers together so they can be passed around as one
 * object. The writers are set once in the constructor and exposed only through getters, so a
 * holder keeps the same three writers for its lifetime.
 */
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Audit;

using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    class EventWriterHolder
    {
        private IFileDataSetWriter<Event> contentWriter;
        private IFileDataSetWriter<SecurityEvent> securityWriter;
        private ISharePointEventWriter<ViewEvent, CustomSharePointEvent> viewWriter;

        /// <summary>
        /// No null checks are made, so a null writer is stored and returned as given.
        /// </summary>
        public EventWriterHolder(IFileDataSetWriter<Event> contentWriter, IFileDataSetWriter<SecurityEvent> securityWriter,
            ISharePointEventWriter<ViewEvent, CustomSharePointEvent> viewWriter)
        {
            this.contentWriter = contentWriter;
            this.securityWriter = securityWriter;
            this.viewWriter = viewWriter;
        }

        public IFileDataSetWriter<Event> ContentWriter => contentWriter;
        public IFileDataSetWriter<SecurityEvent> SecurityWriter => securityWriter;
        public ISharePointEventWriter<ViewEvent, CustomSharePointEvent> ViewWriter => viewWriter;
    }
}
