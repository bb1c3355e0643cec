/*
 * Lists the DiffQuery workflow variants; Default is first, so it is the zero value.
 */
namespace Ellavan.O365.AzureAd
{
    public enum DiffQueryWorkflowVersion
    {
        Default,
        Meissa
    }
}
