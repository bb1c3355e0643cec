using System;
using System.Globalization;
using Ellavan.DataClassification.Core.Resources;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// A path could not be split into its parts.
    /// </summary>
    public class ParsePathException : Exception
    {
        public ParsePathException(string path, Exception innerException)
            : base(string.Format(CultureInfo.InvariantCulture, DataClassificationResource.UnableParsePathException, path), innerException)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
