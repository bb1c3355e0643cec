/*
 * Builds command lines for the external SQLGroupPolicyCollector.exe and runs it synchronously to
 * collect either an old (folder) version or the current version of group policies. GetArguments
 * assembles the quoted arguments, EscapeArgument applies Windows command-line quoting rules to
 * each string, and RunCollector starts the hidden process from the executing assembly's directory
 * and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Ellavan.ADA.GroupPolicy
{
    public class GroupPolicySnapshotCollector
    {
        private static string GetArguments(Guid sessionId, string server, string repository, bool isFolder, Guid diffSessionId, string diffServer, Guid systemId, string xslFilePath)
        {
            StringBuilder sb = new StringBuilder();
            // Positional arguments come first, in the order repository, folder flag, server; the
            // bool is written as True or False.
            sb.AppendFormat("\"{0}\" {1} \"{2}\"", EscapeArgument(repository), isFolder, EscapeArgument(server));

            if (!string.IsNullOrEmpty(xslFilePath))
            {
                sb.AppendFormat(" -XmlManipulationFilePath \"{0}\"", EscapeArgument(xslFilePath));
            }

            if (sessionId != Guid.Empty)
            {
                sb.AppendFormat(" -CollectConfiguationSessionId {0}", sessionId.ToString());
            }

            if (!string.IsNullOrEmpty(diffServer))
            {
                sb.AppendFormat(" -ComparedWithServer \"{0}\"", EscapeArgument(diffServer));
            }            

            // Unlike the optional flags above, SessionId and SystemId are always appended,
            // formatted as hyphenated GUIDs.
            sb.AppendFormat(" -SessionId \"{0}\"", diffSessionId.ToString("D"));
            sb.AppendFormat(" -SystemId \"{0}\"", systemId.ToString("D"));
            return sb.ToString();
        }

        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // Backslashes directly before a quote are doubled and the quote itself is escaped, so
            // the quote survives inside a quoted argument; for example say "hi" becomes say
            // \"hi\".
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled because the caller wraps the value in quotes;
            // C:\dir\ becomes C:\dir\\, so the closing quote is not treated as escaped.
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        private static void CollectOldVersion( string repository, string server, Guid diffSessionId, string diffServer, Guid systemId, string xslFilePath )
        {
            // Passing Guid.Empty leaves out the -CollectConfiguationSessionId flag; isFolder is
            // true for old-version collection.
            string arguments = GetArguments(Guid.Empty, server, repository, true, diffSessionId, diffServer, systemId, xslFilePath);
            RunCollector(arguments);
        }

        private static void CollectOldVersion( string repository, string server, Guid sessionId, Guid diffSessionId, string diffServer, Guid systemId, string xslFilePath )
        {
            string arguments = GetArguments(sessionId, server, repository, true, diffSessionId, diffServer, systemId, xslFilePath);
            RunCollector(arguments);
        }

        private static void RunCollector(string arguments)
        {
            Process processCollector = new Process();
            ProcessStartInfo startInfoCollector = new ProcessStartInfo();

            startInfoCollector.Arguments = arguments;
            Trace.TraceInformation("Collector arguments: {0}", startInfoCollector.Arguments);           

            // The collector executable must sit beside the executing assembly, and its working
            // directory is set to that folder.
            startInfoCollector.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SQLGroupPolicyCollector.exe");
            startInfoCollector.WorkingDirectory = Path.GetDirectoryName(startInfoCollector.FileName);
            startInfoCollector.CreateNoWindow = true;            
            startInfoCollector.WindowStyle = ProcessWindowStyle.Hidden;
            startInfoCollector.UseShellExecute = false;
            processCollector.StartInfo = startInfoCollector;
            processCollector.Start();
            // Blocks the calling thread until the collector process exits.
            processCollector.WaitForExit();
        }

        private static void CollectCurrentVersion(Guid sessionId, string server, string repository, Guid diffSessionId, string diffServer, Guid systemId, string xslFilePath )
        {
            Trace.TraceInformation("Starting collection of current group policies version...");
            // isFolder is false here; that is the only difference from the old-version overload
            // that takes a session ID.
            string arguments = GetArguments(sessionId, server, repository, false, diffSessionId, diffServer, systemId, xslFilePath);
            RunCollector(arguments);
            Trace.TraceInformation("Completed collection of current group policies version...");
        }
    }
}
