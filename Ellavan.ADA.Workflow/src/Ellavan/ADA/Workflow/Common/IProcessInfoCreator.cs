/*
 * Declares a factory for the start information of a process.
 */
using System.Diagnostics;
namespace Ellavan.ADA.Workflow.Common
{
    public interface IProcessInfoCreator
    {
        ProcessStartInfo Create();
    }
}
