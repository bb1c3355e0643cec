// The strings the code reads from this assembly's Properties.Resources that the generated Resources
// class (Resources.Designer.cs) does not hold, read the same way. The .resx with their texts is not
// in the tree, so reading one fails at run time (MissingManifestResourceException).
namespace Ellavan.Spa.Common.Sit.Properties
{
    internal partial class Resources
    {
        internal static string CommonConfigurationGetterAsArgumentFailure => ResourceManager.GetString("CommonConfigurationGetterAsArgumentFailure", Culture);

        internal static string DefaultRiskAssessmentProxySettingsAsArgumentFailure => ResourceManager.GetString("DefaultRiskAssessmentProxySettingsAsArgumentFailure", Culture);

        internal static string RiskAssessmentAttemptToSetStateWhichIsFinal => ResourceManager.GetString("RiskAssessmentAttemptToSetStateWhichIsFinal", Culture);

        internal static string RiskAssessmentInternalServiceTcpAddress => ResourceManager.GetString("RiskAssessmentInternalServiceTcpAddress", Culture);

        internal static string RiskAssessmentProxyUseCancel => ResourceManager.GetString("RiskAssessmentProxyUseCancel", Culture);

        internal static string RiskAssessmentProxyUseUpload => ResourceManager.GetString("RiskAssessmentProxyUseUpload", Culture);

        internal static string RiskAssessmentRunForTimeoutWithState => ResourceManager.GetString("RiskAssessmentRunForTimeoutWithState", Culture);

        internal static string RiskAssessmentStateChangesInFormat => ResourceManager.GetString("RiskAssessmentStateChangesInFormat", Culture);

        internal static string RiskAssessmentStateIgnoresSignal => ResourceManager.GetString("RiskAssessmentStateIgnoresSignal", Culture);

        internal static string RiskAssessmentUnknownState => ResourceManager.GetString("RiskAssessmentUnknownState", Culture);

        internal static string RiskAssessmentUploadingWaitAlgorithmUnexpectedResultExceptionMessage => ResourceManager.GetString("RiskAssessmentUploadingWaitAlgorithmUnexpectedResultExceptionMessage", Culture);

    }
}
