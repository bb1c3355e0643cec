/*
 * Carries a setting's internal name and ten value strings. Every property starts as null, and the
 * class does no checking or conversion.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public class ConfRepGPOProperties : IConfRepGPOProperties
    {
        public string SettingInternalName { get; set; }

        public string Value0 { get; set; }

        public string Value1 { get; set; }

        public string Value2 { get; set; }

        public string Value3 { get; set; }

        public string Value4 { get; set; }

        public string Value5 { get; set; }

        public string Value6 { get; set; }

        public string Value7 { get; set; }

        public string Value8 { get; set; }

        public string Value9 { get; set; }
    }
}
