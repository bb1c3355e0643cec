/*
 * Declares a builder that produces a command-line argument string.
 */
namespace Ellavan.ADA.Workflow.Common
{
    public interface IArgumentsBuilder
    {
        string BuildArguments();
    }
}
