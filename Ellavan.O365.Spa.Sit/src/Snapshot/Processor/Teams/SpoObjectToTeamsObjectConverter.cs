/*
 * Turns SharePoint file items into Teams objects, appending the URL's extension to the name and
 * numbering each converted file from zero in call order; other item types yield null.
 */
using System;
using System.IO;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Entity.Team;
using Ellavan.Spa.Common.Converter;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams
{
    class SpoObjectToTeamsObjectConverter : IConverter<SpoObject, TeamsObject>
    {
        private int _counter;

        public SpoObjectToTeamsObjectConverter()
        {
            _counter = 0;
        }

        public TeamsObject Convert(SpoObject spoObject)
        {
            if (spoObject.Type != SpoObjectType.ListItemFile)
            {
                return null;
            }

            var nameToConvert = spoObject.Name + GetExtension(spoObject.Url);
            // For example, Name "report" with a Url ending in "report.docx" gives "report.docx";
            // the fallback to Name is taken only when both parts are empty.
            var name = string.IsNullOrEmpty(nameToConvert) ? spoObject.Name : nameToConvert;

            var result = new TeamsObject(_counter, spoObject.Id, spoObject.Url, name, spoObject.SharePointOnlineId);

            // Only converted files advance the counter, so skipped items leave no gaps.
            _counter++;

            return result;
        }

        private static string GetExtension(string name)
        {
            var nameToConvert = name;
            var extension = Path.GetExtension(nameToConvert);

            return extension;
        }
    }
}
