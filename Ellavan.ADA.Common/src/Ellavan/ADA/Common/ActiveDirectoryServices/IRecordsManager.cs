/*
 * Contract for loading and saving a list of string records.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    public interface IRecordsManager
    {
        List<string> LoadData();

        void SaveData(List<string> data);
    }
}
