// Part of Ellavan.IUT.Library, missing from the tree and written from its caller (005
// InactiveUserReportMailer): where a mail report's template stands.
using System.IO;

namespace Ellavan.IUT.Library
{
    public static class SharedFuncs
    {
        public enum TemplateType
        {
            /// <summary>The report to the task's administrators.</summary>
            Task,
            /// <summary>The report to the manager of a special folder's users.</summary>
            SpecialFolder
        }

        /// <summary>
        /// The template "&lt;type&gt;.xml" in the template folder; a trial (not full) version takes
        /// "&lt;type&gt;.Trial.xml" where the folder holds one.
        /// </summary>
        public static string GetReportTemplateVersionBased(bool fullVersion, string templateFolder, TemplateType type)
        {
            string folder = templateFolder ?? string.Empty;
            string trial = Path.Combine(folder, type + ".Trial.xml");
            return !fullVersion && File.Exists(trial) ? trial : Path.Combine(folder, type + ".xml");
        }
    }
}
