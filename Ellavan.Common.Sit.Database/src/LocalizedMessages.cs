using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class LocalizedMessages
{
  private static ResourceManager resourceManager;
  private static CultureInfo resourceCulture;

  internal static ResourceManager GetResourceManager()
  {
    if (LocalizedMessages.resourceManager == null)
      LocalizedMessages.resourceManager = new ResourceManager(StringResolver.ResolveString(159637698), typeof (LocalizedMessages).Assembly);
    return LocalizedMessages.resourceManager;
  }

  internal static CultureInfo GetCulture() => LocalizedMessages.resourceCulture;

  internal static void SetCulture(CultureInfo culture) => LocalizedMessages.resourceCulture = culture;

  internal static string GetMessageFirst() => LocalizedMessages.GetResourceManager().GetString(StringResolver.ResolveString(159637687), LocalizedMessages.resourceCulture);

  internal static string GetMessageSecond() => LocalizedMessages.GetResourceManager().GetString(StringResolver.ResolveString(159637675), LocalizedMessages.resourceCulture);

  internal static string GetMessageThird() => LocalizedMessages.GetResourceManager().GetString(StringResolver.ResolveString(159637602), LocalizedMessages.resourceCulture);

  internal static string GetMessageFourth() => LocalizedMessages.GetResourceManager().GetString(StringResolver.ResolveString(159637569), LocalizedMessages.resourceCulture);
}
