/*
 * Maps each cloud name, taken from a resource string, to an XML source from Messages, and
 * deserializes those sources into NationalCloudEndpoint objects. The name-to-source table is built
 * once per type. GetNationalClouds loads all six sources again on every call and returns a new
 * case-insensitive dictionary.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.NationalClouds;

internal sealed class NationalCloudRegistry
{
    private static Dictionary<string, string> nationalCloudsDictionary = new Dictionary<string, string> {
    { ResourceStrings.GetString(-1027377131), Messages.GetRootElementName() },
    { ResourceStrings.GetString(-1027377058), Messages.GetMessageFour() },
    { ResourceStrings.GetString(-1027377077), Messages.GetMessageFive() },
    { ResourceStrings.GetString(-1027376970), Messages.GetMessageSix() },
    { ResourceStrings.GetString(-1027376995), Messages.GetMessageTwo() },
    { ResourceStrings.GetString(-1027377005), Messages.GetMessageOne() }
    };
    public Dictionary<string, NationalCloudEndpoint> GetNationalClouds()
    {
        var nationalCloudsObject = new Dictionary<string, NationalCloudEndpoint>(StringComparer.OrdinalIgnoreCase);
        foreach (var kvp in nationalCloudsDictionary)
        {
            // Add throws if two names differ only by case, because the result dictionary ignores
            // case while the static table does not.
            nationalCloudsObject.Add(kvp.Key, LoadNationalCloud(kvp.Value));
        }
        return nationalCloudsObject;
    }
    public static NationalCloudEndpoint LoadNationalCloud(string resourceAddress)
    {
        var azAdEndpointFile = resourceAddress;
        var nationalCloud = XmlSerializeController<NationalCloudEndpoint>.Load(azAdEndpointFile);
        return nationalCloud;
    }
}
