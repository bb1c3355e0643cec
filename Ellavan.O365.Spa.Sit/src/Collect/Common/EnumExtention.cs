using System;

using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Collect.Common
{
  /// <see ref="https://stackoverflow.com/a/23583395/11067019">
  ///   Althrough https://stackoverflow.com/a/13568691 is original post,
  ///   that one misses Extention function in class VS extending ScType
  /// </see>
  /// <remarks>Currently Sit Management uses net45 so ScType has no extending functinos</remarks>
  /// <see ref="https://stackoverflow.com/a/12340611">
  ///   When struct is extended fand Enum used as value SomeEnumStruct.EnumValue
  ///   in some cases, like using case EnumType : returns error.
  /// </see>
  public static class EnumExtention
  {
    /// <summary>
    /// Both values are cast to byte, so only the low 8 bits are compared. Example: Personal|Admin
    /// tested against Admin gives true. A flag of 0 always gives true.
    /// </summary>
    public static bool HasFlag(this ScType siteType, ScType flag)
    {
      return ((byte)siteType & (byte)flag) == (byte)flag;
    }


    /// <summary>
    /// Any SiteType not listed here maps to ScType.None.
    /// </summary>
    public static ScType Convert(this SiteType siteType)
    {
      switch (siteType)
      {
        case SiteType.Default:
          return ScType.Default;

        case SiteType.Personal:
          return ScType.Personal;

        case SiteType.Admin:
          return ScType.Admin;
      }

      return ScType.None;
    }
  }
}
