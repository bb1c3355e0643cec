// Part of EllaVan.ComputerCollectionCRProviderType, written from its callers (092, 155
// ChangeReporterProvider2.Update): what the computer-collection page hands to a provider's Update.
// The callers read nothing from it.
using System;

namespace EllaVan.ComputerCollectionCRProviderType
{
    public class ComputerCollectionEventArgs : EventArgs
    {
    }
}
