/*
 * Finds the path to show for the object an audit event changed. It tries its resolvers in a fixed
 * order and falls back to the event's raw ObjectModified text when none gives a non-empty result.
 */
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class PathProcessor
    {
        private string localPath = string.Empty;
        private List<IPathResolver> pathResolvers = null;
        public PathProcessor(string	domainName)
        {
            // Order matters: the Exchange management console resolver is asked first, and the
            // cn-name resolver only if it does not succeed.
            this.pathResolvers = new List<IPathResolver>();
            this.pathResolvers.Add(new ExEMCPathResolver(domainName));
            this.pathResolvers.Add(new cnNamePathResolver());
        }

        public string ResolvePath(AALResult._Event aalResultEvent)
        {
            string result = null;

            // With no cmdlet name no resolver runs, so the result is always ObjectModified.
            if (!string.IsNullOrEmpty(aalResultEvent.Cmdlet))
            {
                foreach (IPathResolver resolver in this.pathResolvers)
                {
                    if (resolver.TryResolvePath(aalResultEvent, out result))
                        break;
                }
            }

            // Also covers a resolver that reports success but leaves the path empty.
            if(string.IsNullOrEmpty(result))
                result = aalResultEvent.ObjectModified;

            return result;
        }
    }
}
