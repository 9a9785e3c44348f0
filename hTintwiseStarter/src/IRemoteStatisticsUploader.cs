using System;

namespace hRemoteStatisticsUploader
{
    /// <summary>
    /// The contract of the remote statistics plug-in, found by this name in the statistics folder.
    /// </summary>
    public interface IRemoteStatisticsUploader
    {
        string StoreNumber { get; set; }
        string ShopName { get; set; }
        bool LoadXmlSettings(string pXmlFileName);
        void Start(int pDispenserFamily, DateTime pStartTime, string pStoreName, int pStoreNumber, string pSerialNumber);
    }
}
