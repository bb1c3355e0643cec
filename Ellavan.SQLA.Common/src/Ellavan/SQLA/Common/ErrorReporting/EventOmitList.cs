/*
 * Decides whether an event should be suppressed by checking it against rules read once, when the
 * object is built, from a text file named by cpName in the executing assembly's folder. Loading
 * runs through SyncHelper.ExecuteWithMutex under a name built from cpName. It logs the file
 * contents to Trace and ends with an empty rule set if any exception occurs. Each kept line gives
 * three comma-separated patterns, for managed object, target and message text, checked with
 * AD_Utils.IsInWildcards. IsOmitted returns true as soon as one rule matches all three.
 */
namespace Ellavan.SQLA.Common.ErrorReporting
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Ellavan.SQLA.Common.Helpers;
    using Ellavan.SQLA.Common.Utils;

    public class EventOmitList : IEventOmitList
    {
        /// <summary>
        /// One parsed line: patterns for managed object, target and message, in the file's column
        /// order.
        /// </summary>
        private class OmitRule
        {
            private string objectPattern;
            public string GetObjectPattern()
            {
                return objectPattern;
            }
            public void SetObjectPattern(string filter)
            {
                this.objectPattern = filter;
            }
            private string targetPattern;
            public string GetTargetPattern()
            {
                return targetPattern;
            }
            public void SetTargetPattern(string filter)
            {
                this.targetPattern = filter;
            }
            private string messagePattern;
            public string GetMessagePattern()
            {
                return messagePattern;
            }
            public void SetMessagePattern(string filter)
            {
                this.messagePattern = filter;
            }
        }

        /// <summary>
        /// Used both as the file name looked up beside the assembly and as the base of the mutex
        /// name.
        /// </summary>
        private readonly string cpName = "Ellavan.SQLA.EventsOmitList";
        private readonly IEventMessageFactory messageFactory;
        private readonly IEnumerable<OmitRule> items;

        public EventOmitList(IEventMessageFactory messageFactory)
        {
            this.messageFactory = messageFactory;

            // Gives "Ellavan.SQLA.EventsOmitList;.mutex".
            var mutexName = cpName + ";" + ".mutex";
            // Rules are read only here, so later edits to the file are not seen by this instance.
            items = SyncHelper.ExecuteWithMutex(LoadItems, mutexName);
        }

        public bool IsOmitted(ErrorReporting.Common.Event ev)
        {
            // Message text is built lazily, only once a rule passes the object and target checks,
            // and then reused for the remaining rules.
            string evTextCache = null;

            foreach (var item in items)
            {
                if (!AD_Utils.IsInWildcards(ev.ManagedObject, item.GetObjectPattern()))
                    continue; // ManagedObject is not matching filter

                if (!AD_Utils.IsInWildcards(ev.Target, item.GetTargetPattern()))
                    continue; // Target is not matching filter

                // we need to generate final message text for pattern checking
                if (evTextCache == null)
                {
                    evTextCache = messageFactory.GetEventText(ev.SqlaEventId, ev.Parameters);
                    if (evTextCache != null)
                        evTextCache = evTextCache.Replace(Environment.NewLine, string.Empty);
                }

                if (AD_Utils.IsInWildcards(evTextCache, item.GetMessagePattern()))
                    return true;
            }

            // With no rules, for example a missing file or a failed load, nothing is omitted.
            return false;
        }

        private IEnumerable<OmitRule> LoadItems()
        {
            var result = Enumerable.Empty<OmitRule>();
            try
            {
                // ToList runs the lazy ReadLines iterator inside the try, so file errors are
                // caught here, and the lines are read once for both logging and parsing.
                var lines = ReadLines().ToList();
                var sb = new StringBuilder();
                foreach (var line in lines)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(line);
                }
                Trace.TraceInformation($"EventsOmitList ({cpName}) contents:{sb.ToString()}");
                result = Parse(lines);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Failed to load EventsOmitList ({cpName}) contents: {ex}");
            }

            return result;
        }

        /// <summary>
        /// Reads ManagedObject-Target-Message omitting template lines from the file next to the assembly.
        /// </summary>
        /// <returns>IEnumerable<string> template lines</returns>
        private IEnumerable<string> ReadLines()
        {
            string fileNameWithFolder = GetAbsoluteFromRelative(cpName);

            // A missing file yields no lines and so no rules, without an error.
            if (!File.Exists(fileNameWithFolder))
                yield break;

            using (StreamReader sr = new StreamReader(fileNameWithFolder, Encoding.Default))
            {
                // lines that are empty or start with ';' are skipped
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (!string.IsNullOrEmpty(line) && !line.StartsWith(";"))
                        yield return line;
                }
            }
        }

        /// <summary>
        /// Parses items templates returning set of OmitRule objects matching to the templates
        /// </summary>
        /// <param name="lines">items templates</param>
        /// <returns>IEnumerable<OmitRule></returns>
        private IEnumerable<OmitRule> Parse(IEnumerable<string> lines)
        {
            List<OmitRule> result = new List<OmitRule>();
            foreach (var line in lines)
            {
                var item = ParseLines(line);
                if (item == null)
                    continue;
                result.Add(item);
            }
            return result;
        }

        private static string GetAbsoluteFromRelative(string relativeName)
        {
            // The folder comes from the executing assembly's location, not the current working
            // directory.
            var dllDir = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;
            var absoluteFileName = Path.Combine(dllDir, relativeName);
            return absoluteFileName;
        }

        private OmitRule ParseLines(string outPattern)
        {
            // Repeats the ReadLines filter so this parser also copes with unfiltered input.
            if (string.IsNullOrEmpty(outPattern) || outPattern.StartsWith(";"))
                return null;

            // Patterns cannot contain commas: "*,*,*timeout*" makes one rule, while a line with
            // two or four fields is dropped without a warning.
            var templates = outPattern.Split(',');
            if (templates.Length != 3)
                return null;

            var item = new OmitRule();
            item.SetObjectPattern(templates[0]);
            item.SetTargetPattern(templates[1]);
            item.SetMessagePattern(templates[2]);

            return item;
        }
    }
}
