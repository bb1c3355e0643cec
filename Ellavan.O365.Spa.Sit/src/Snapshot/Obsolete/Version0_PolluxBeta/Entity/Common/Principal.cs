/*
 * Holds one principal record as values set once in the constructor, and converts it to and from a
 * single CSV line. ConvertToCsv writes the seven values in a fixed order, with the two enums as
 * integers. ConvertFromCsv reads them back from the same positions, so the two methods must keep
 * the same field order.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums;
using System;
using System.Linq;
using Ellavan.Spa.Common.Obsolete.Meissa_9_96;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common
{
  internal class Principal
  {
    private readonly int _id;
    private readonly string _name;
    private readonly string _aadId;
    private readonly string _roleTemplateId;
    private readonly bool _isDynamic;
    private readonly PrincipalType _type;
    private readonly WellKnownType _wellKnownType;

    public Principal(
      int id,
      string name,
      string aadId,
      string roleTemplateId,
      bool isDynamic,
      PrincipalType type,
      WellKnownType wellKnownType)
    {
      _id = id;
      _name = name;
      _aadId = aadId;
      _roleTemplateId = roleTemplateId;
      _isDynamic = isDynamic;
      _type = type;
      _wellKnownType = wellKnownType;
    }

    public int Id => _id;
    public string Name => _name;
    public string AadId => _aadId;
    public string RoleTemplateId => _roleTemplateId;
    public bool IsDynamic => _isDynamic;
    public PrincipalType Type => _type;
    public WellKnownType WellKnownType => _wellKnownType;

    #region csv

    /// <summary>
    /// Positions 0 to 6 are the contract with ConvertFromCsv. For example, a principal with Id 5
    /// and IsDynamic false puts "5" at index 0 and "False" at index 4, which int.Parse and
    /// bool.Parse turn back into the same values.
    /// </summary>
    public static string ConvertToCsv(Principal principal)
    {
      var fields = new String[7];

      fields[0] = principal.Id.ToString();
      fields[1] = principal.Name;
      fields[2] = principal.AadId;
      fields[3] = principal.RoleTemplateId;
      fields[4] = principal.IsDynamic.ToString();
      fields[5] = ((int)principal.Type).ToString();
      fields[6] = ((int)principal.WellKnownType).ToString();

      return CsvHelper.Join(fields);
    }

    public static Principal ConvertFromCsv(String str)
    {
      var fields = CsvHelper.Split(str, 7);

      return new Principal(int.Parse(fields[0]),
                           fields[1],
                           fields[2],
                           fields[3],
                           bool.Parse(fields[4]),
                           (PrincipalType)int.Parse(fields[5]),
                           (WellKnownType)int.Parse(fields[6]));
    }

    #endregion
  }
}
