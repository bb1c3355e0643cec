using System;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.Common.Exchange2010
{
    /// <summary>
    /// Reports success only when conversion returns a text other than the one it was given, so an
    /// unchanged path counts as not resolved and the processor moves on.
    /// </summary>
    public class cnNamePathResolver : IPathResolver
    {

        public bool TryResolvePath(AALResult._Event aalResultEvent, out string newPath)
        {
            newPath = null;

            if (!string.IsNullOrEmpty(aalResultEvent.ObjectModified))
            {
                newPath = this.Resolve(aalResultEvent.ObjectModified);
            }
            return (!string.IsNullOrEmpty(newPath) && string.Compare(aalResultEvent.ObjectModified ,newPath) != 0);
        }

        public bool ResolvesCmdlet(string path)
        {
            return ADsPathDetector.IsCanonicalName(path);
        }

        private string Resolve(string path)
        {
            string newPath = string.Empty;
            try
            {
                newPath = ADPathConverter.ConvertCNToObjectPath(path);
            }
            catch (Exception exc)
            {
                // On conversion error the original text is returned, which counts as not resolved
                // in TryResolvePath.
                System.Diagnostics.Trace.TraceError("Error occurs during CN Path conversion. Used original name instead. Path: {0}, exception: {1}.", path, exc);
                newPath = path;
            }
            return newPath;
        }
    }
}
