/*
 * Picks which list container each getter returns. It uses two loaders built over the same default
 * directory: one is also given the agent directory, the other gets null in its place. The
 * properties getter calls ListHelper.CreateDefaultList for two paths under the agent directory,
 * then uses the agent-aware loader only if its source check passes. The path and object getters
 * use the agent-aware loader only when a given file exists in the agent directory, and otherwise
 * fall back to the other loader.
 */
using System.IO;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.EllavanLists;

internal sealed class OmitListProvider : IOmitListProvider
{
    private readonly ListContainersLoader loaderObjectPath;
    private readonly ListContainersLoader loaderObjectProperties;
    private readonly string sitagentDirectory;

    public OmitListProvider(string defaultDirectory, string sitagentDirectory)
    {
        this.loaderObjectPath = new ListContainersLoader(defaultDirectory, sitagentDirectory);
        // Passing null for the second directory gives a loader that ignores the agent directory;
        // each getter falls back to it.
        this.loaderObjectProperties = new ListContainersLoader(defaultDirectory, (string)null);
        this.sitagentDirectory = sitagentDirectory;
    }

    public IOmitContainer GetPropertiesContainer()
    {
        // Both calls run on every request and before the source check, so the check below sees
        // whatever these calls leave in the agent directory.
        ListHelper.CreateDefaultList(Path.Combine(sitagentDirectory, StringDecoder.GetString(67866872)), LocalizedMessages.GetLocalizedText18());
        ListHelper.CreateDefaultList(Path.Combine(sitagentDirectory, StringDecoder.GetString(67866833)), LocalizedMessages.GetLocalizedText20());
        if (this.loaderObjectPath.CheckOmitPropertyContainerSources())
        {
            return this.loaderObjectPath.OmitPropertyContainer();
        }

        return this.loaderObjectProperties.OmitSitPropertyContainer();
    }

    public IOmitContainer GetPathContainer()
    {
        // Each call checks for the file again, so a file added or removed between calls changes
        // which loader answers.
        if (File.Exists(Path.Combine(this.sitagentDirectory, StringDecoder.GetString(67866792))))
        {
            return this.loaderObjectPath.UiOmitPathContainer();
        }

        return this.loaderObjectProperties.UiOmitPathContainer();
    }

    public IOmitContainer GetObjectContainer()
    {
        if (File.Exists(Path.Combine(this.sitagentDirectory, StringDecoder.GetString(67866753))))
        {
            return this.loaderObjectPath.OmitObjectContainer();
        }

        return this.loaderObjectProperties.OmitObjectContainer();
    }
}
