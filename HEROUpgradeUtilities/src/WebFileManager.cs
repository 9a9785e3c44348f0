using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace HERO_UpgradeUtilities
{
    /// <summary>
    /// Moves files between a folder on a web or FTP server (WebAddress, with its user name and
    /// password) and this machine, through one WebClient whose events tell the end and progress of
    /// the asynchronous transfers.
    /// </summary>
    public class WebFileManager
    {
        private string _WebAddress = "";
        private string _UserName = "";
        private string _Password = "";
        private WebClient _Client = new WebClient();

        public string WebAddress { get { return _WebAddress; } set { _WebAddress = value; } }
        public string UserName { get { return _UserName; } set { _UserName = value; } }
        public string Password { get { return _Password; } set { _Password = value; } }

        [XmlIgnore]
        public WebClient Client { get { return _Client; } }

        public void CopyFrom(WebFileManager pSource)
        {
            _WebAddress = pSource._WebAddress;
            _UserName = pSource._UserName;
            _Password = pSource._Password;
        }

        /// <summary>The address of a file in the WebAddress folder.</summary>
        public Uri GetFileUri(string pFileName)
        {
            return new Uri(new Uri(_WebAddress.TrimEnd('/') + "/"), pFileName);
        }

        private WebClient PreparedClient()
        {
            _Client.Credentials = new NetworkCredential(_UserName, _Password);
            return _Client;
        }

        public void DownloadFile(string pFileName, string pDestinationPath)
        {
            DownloadFile(GetFileUri(pFileName), Path.Combine(pDestinationPath, pFileName));
        }

        public void DownloadFile(Uri pAddress, string pDestinationFullFileName)
        {
            PreparedClient().DownloadFile(pAddress, pDestinationFullFileName);
        }

        public void DownloadFileAsync(string pFileName, string pDestinationPath)
        {
            DownloadFileAsync(GetFileUri(pFileName), Path.Combine(pDestinationPath, pFileName));
        }

        public void DownloadFileAsync(Uri pAddress, string pDestinationFullFileName)
        {
            PreparedClient().DownloadFileAsync(pAddress, pDestinationFullFileName);
        }

        /// <summary>Sends the file into the WebAddress folder under its own name.</summary>
        public void UploadFile(string pFullFileName)
        {
            PreparedClient().UploadFile(GetFileUri(Path.GetFileName(pFullFileName)), pFullFileName);
        }

        public void UploadFileAsync(string pFullFileName)
        {
            PreparedClient().UploadFileAsync(GetFileUri(Path.GetFileName(pFullFileName)), pFullFileName);
        }

        /// <summary>Deletes a file of the WebAddress folder (FTP).</summary>
        public FtpWebResponse RemoveFile(string pFileName)
        {
            FtpWebRequest VW_Request = (FtpWebRequest)WebRequest.Create(GetFileUri(pFileName));
            VW_Request.Method = WebRequestMethods.Ftp.DeleteFile;
            VW_Request.Credentials = new NetworkCredential(_UserName, _Password);
            return (FtpWebResponse)VW_Request.GetResponse();
        }
    }
}
