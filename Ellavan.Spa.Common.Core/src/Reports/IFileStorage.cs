/*
 * Adds a file by name to storage, with a flag for moving it.
 */
using System;

namespace Ellavan.Spa.Common.Core.Reports
{
    public interface IFileStorage
    {
        void AddFile(String fileName, Boolean move);
    }
}
