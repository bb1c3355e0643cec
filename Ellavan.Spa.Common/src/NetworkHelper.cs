// Written from its caller (172 TaskService, which names this machine in its e-mail reports).
namespace Ellavan.Spa.Common.Helpers
{
    public static class NetworkHelper
    {
        public static string GetCurrentComputerName()
        {
            return System.Environment.MachineName;
        }
    }
}
