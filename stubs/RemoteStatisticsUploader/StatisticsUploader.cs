// Stand-in for the remote statistics plug-in (hRemoteStatisticsUploader) that the starter finds in
// HERODataPath\StatisticsData and starts once a run: Start sends the starter's record (dispenser
// family, start time, store name and number, serial number) to the statistics server named in
// RemoteStatisticsUploader.xml in that folder, <Settings ServerAddress="http://..."/>, by HTTP PUT.
using System;
using System.IO;
using System.Net;
using System.Xml.Linq;

namespace RemoteStatisticsUploader
{
    public class StatisticsUploader : hRemoteStatisticsUploader.IRemoteStatisticsUploader
    {
        private string _ServerAddress;

        public string StoreNumber { get; set; }
        public string ShopName { get; set; }

        /// <summary>"" reads the settings file in the statistics folder (the plug-in is loaded from bytes: it has no location).</summary>
        public bool LoadXmlSettings(string pXmlFileName)
        {
            try
            {
                if (pXmlFileName == "")
                    pXmlFileName = Path.Combine(SelbeBex.Statics.GalraTo.HERODataPath, "StatisticsData", "RemoteStatisticsUploader.xml");
                _ServerAddress = XDocument.Load(pXmlFileName).Root.Attribute("ServerAddress").Value;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Start(int pDispenserFamily, DateTime pStartTime, string pStoreName, int pStoreNumber, string pSerialNumber)
        {
            if (_ServerAddress == null && !LoadXmlSettings(""))
                return;
            using (WebClient cClient = new WebClient())
                cClient.UploadString(_ServerAddress + pSerialNumber + ".txt", "PUT",
                    string.Join(";", pDispenserFamily, pStartTime.ToString("s"), pStoreName, pStoreNumber, pSerialNumber));
        }
    }
}
