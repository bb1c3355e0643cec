/*
 * Turns a URL zone into a WebApplicationZone tied to the web application id fixed at construction,
 * so one instance serves the zones of a single web application.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Common.Converter;
    using Snapshot.Entity.Common;
    using SharePoint.Audit.Services.Interfaces;

    internal class WebAppZoneConverter : IConverter<UrlZone, WebApplicationZone>
    {
        private readonly int webAppId;

        public WebAppZoneConverter(int webAppId)
        {
            this.webAppId = webAppId;
        }

        public WebApplicationZone Convert(UrlZone source)
        {
            return new WebApplicationZone(webAppId, EnumConverter.Convert(source));
        }
    }
}
