/*
 * Builds an ObjectPropertyOmitContainer from only the keys of a list data reader, opened either
 * from a list source alone or from a source and section.
 */
using Ellavan.ADA.Common.EllavanLists;

internal sealed class ListKeyLoader
{
    public static ObjectPropertyOmitContainer LoadKeys(string listSource)
    {
        return new ObjectPropertyOmitContainer(EllaVanListsUtils.CreateDataReader(listSource).GetKeysOnly(false));
    }

    public static ObjectPropertyOmitContainer LoadKeys(string listSource, string listSection)
    {
        return new ObjectPropertyOmitContainer(EllaVanListsUtils.CreateDataReader(listSource, listSection).GetKeysOnly(false));
    }
}
