/*
 * Describes the platform contract that Common forwards each call to unchanged. Common's DeleteFile
 * calls ExistsFile before DeleteFile, so implementations should answer existence checks without
 * side effects.
 */
using System.IO;

namespace hStorageManagementPCL
{

    public interface IStreamManager
    {
        TextReader GetStreamReader(string pFullFilePath);
        TextWriter GetStreamWriter(string pFullFilePath);
        bool ExistsFile(string pFullFilePath);
        bool ExistsDirectory(string pDirectoryPath);
        bool DeleteDirectory(string pDirectoryPath, bool pRecursive);
        bool CreateDirectory(string pDirectoryPath);
        string[] GetDirectories(string pDirectoryPath);
        string[] GetFiles(string pDirectoryPath);
        bool DeleteFile(string pFullFilePath);
        bool MoveFile(string pSourceFullFilePath, string pDestinationFullFilePath);
    }
}
