/*
 * Holds the rules GraphApiLogonsFilter applies to failed logons, loaded by XML deserialization
 * from logonFilters.xml. The file's path comes from ListsUtils.GetFilePathByExecModule. A missing
 * or unparsable file gives an empty rule set, so no failed event is matched by a rule.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Ellavan.Auditing.Services.Lists;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    public class LogonEventFiltering
    {
        public LogonEventFiltering()
        {
        }

        /// <summary>
        /// Starts empty, so a default instance matches nothing in GraphApiLogonsFilter's rule
        /// check.
        /// </summary>
        Collection<EventFilter> _eventFilters = new Collection<EventFilter>();

        public Collection<EventFilter> EventFilters
        {
            get { return _eventFilters; }
            set { _eventFilters = value; }
        }

        public static LogonEventFiltering Create()
        {
            var filePath = ListsUtils.GetFilePathByExecModule("logonFilters.xml");

            try
            {
                if (File.Exists(filePath))
                {
                    using (var filterStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(LogonEventFiltering));
                        return (LogonEventFiltering) serializer.Deserialize(filterStream);
                    }
                }
            }
            catch (Exception e)
            {
                // Parse or read errors are only traced as a warning; execution falls through to
                // the empty default.
                Trace.TraceWarning("Unable to parse logon filter file [{0}] with message [{1}].", 
                    filePath, e);
            }
               
            return new LogonEventFiltering();

        }
    }
}
