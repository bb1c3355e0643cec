using System;
using System.Linq;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Parser
    /// </summary>
    public static class SlashSymbolParser
    {
        /// <summary>
        /// Path separator
        /// </summary>
        public const string BackSlashSymbol = "\\";

        /// <summary>
        /// Getting split path
        /// </summary>
        /// <param name="path">Path</param>
        public static string[] Split(string path)
        {
            // Leading, doubled and trailing backslashes leave no empty entries, e.g. a path of the
            // form \\a\b\ splits into two parts.
            return path.Split(new[] {BackSlashSymbol}, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Getting a path prefix
        /// </summary>
        public static string Prefix()
        {
            // Two backslashes, the prefix of a UNC path.
            return string.Join(string.Empty, Enumerable.Repeat(BackSlashSymbol, 2).ToArray());
        }
    }
}
