// Written from its caller (BatcherPolicy): the strongly typed class over Resources.resx, in the form
// the resource builder gives.
namespace Ellavan.Common.MicrosoftGraph
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Ellavan.Common.MicrosoftGraph.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string Trace_Retry_Response_Is_ => ResourceManager.GetString("Trace_Retry_Response_Is_");

        internal static string Trace_Try_Repeat_Again => ResourceManager.GetString("Trace_Try_Repeat_Again");

        internal static string Trace_Status_Base => ResourceManager.GetString("Trace_Status_Base");

        internal static string Trace_Default_Wait_Time_ => ResourceManager.GetString("Trace_Default_Wait_Time_");
    }
}
