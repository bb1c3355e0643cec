// Written from their callers (DcReceiver, DcReceiverSettings, IDcReceiverConfiguration): the receiver's
// settings contract and the detail level of the names filled into classified documents, lost from
// Ellavan.SQLA.DcLib.
using Ellavan.Common.DcLib.Ixdevo;

namespace Ellavan.SQLA.DcLib.Ixdevo
{
    /// <summary>The receiver settings, as read through the receiver configuration.</summary>
    public interface IDcReceiverSettings : IDcReceiverSettingsBase
    {
    }

    /// <summary>What FillName puts into a classified document: only the page URL from the table's
    /// name, or the cached details with names, or with names and ids.</summary>
    public enum DetailLevel
    {
        PageUrlName,
        DetailsWithNames,
        DetailsWithIds
    }
}
