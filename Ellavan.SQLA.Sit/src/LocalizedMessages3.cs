/*
 * Gives typed access to four strings in the assembly's Ellavan.SQLA.Sit.Properties.Resources table
 * through one shared ResourceManager, with a culture override that applies to every lookup.
 */
using System.Globalization;
using System.Resources;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
internal sealed class LocalizedMessages3
{
  /// <summary>
  /// Created on the first call to GetResourceManager and reused by all later lookups.
  /// </summary>
  private static ResourceManager resourceMan;
  /// <summary>
  /// Stays null until SetResourceCulture is called; a null culture makes ResourceManager.GetString
  /// use the current UI culture.
  /// </summary>
  private static CultureInfo resourceCulture;

  internal static ResourceManager GetResourceManager()
  {
    if (LocalizedMessages3.resourceMan == null)
      LocalizedMessages3.resourceMan = new ResourceManager("Ellavan.SQLA.Sit.Properties.Resources", typeof(LocalizedMessages3).Assembly);
    return LocalizedMessages3.resourceMan;
  }

  internal static CultureInfo GetResourceCulture()
  {
    return LocalizedMessages3.resourceCulture;
  }

  internal static void SetResourceCulture(CultureInfo culture)
  {
    LocalizedMessages3.resourceCulture = culture;
  }

  /// <summary>
  /// The method's position picks its key: first is ColumnOwnership, second General, third
  /// ObjectPermissions, fourth SqlServerPermissions.
  /// </summary>
  internal static string GetFirstMessage()
  {
    return LocalizedMessages3.GetResourceManager().GetString("ColumnOwnership", LocalizedMessages3.resourceCulture);
  }

  internal static string GetSecondMessage()
  {
    return LocalizedMessages3.GetResourceManager().GetString("General", LocalizedMessages3.resourceCulture);
  }

  internal static string GetThirdMessage()
  {
    return LocalizedMessages3.GetResourceManager().GetString("ObjectPermissions", LocalizedMessages3.resourceCulture);
  }

  internal static string GetFourthMessage()
  {
    return LocalizedMessages3.GetResourceManager().GetString("SqlServerPermissions", LocalizedMessages3.resourceCulture);
  }
}
