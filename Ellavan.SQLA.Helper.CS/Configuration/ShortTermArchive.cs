// Part of Ellavan.SQLA.Helper.CS, missing from the tree and written from its caller (173 SqlaServiceHost's
// StatusPublisher, which keeps each container's collection state under the short-term archive).
using System;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    /// <summary>The short-term archive's settings: the folder it lies in.</summary>
    public class ShortTermArchive
    {
        public string Path { get; set; }

        /// <summary>The short-term data path of this machine (149 ConfigurationHelper), variables expanded.</summary>
        public static ShortTermArchive GetShortTermArchiveSettings()
        {
            return new ShortTermArchive
            {
                Path = Environment.ExpandEnvironmentVariables(Ellavan.SQLA.Common.Helpers.ConfigurationHelper.GetShortTermPath())
            };
        }
    }
}
