/*
 * Wraps System.IO file and directory calls behind IStreamManager so that callers work only with
 * path strings. Readers, writers and existence checks pass straight through to the framework. The
 * delete, create, list and move methods each log any exception through the shared logger and then
 * rethrow it, so they either succeed (returning true or an array) or throw.
 */
using System;
using System.IO;
using hStorageManagementPCL;
using velveVex;

namespace hWinStoreableStreamService
{
    public class hWinStreamManager : IStreamManager
    {
        private ILog _Log = LogManager.GetLogger("hWinStreamManager");

        public TextReader GetStreamReader(string pFullFilePath)
        {
            // The file is opened at once, and the caller owns the reader and must dispose it.
            return new StreamReader(pFullFilePath);
        }

        public TextWriter GetStreamWriter(string pFullFilePath)
        {
            // Creates the file if absent and overwrites an existing one, since this constructor
            // does not append; the caller must dispose the writer.
            return new StreamWriter(pFullFilePath);
        }

        public bool ExistsFile(string pFullFilePath)
        {
            return File.Exists(pFullFilePath);
        }

        public bool ExistsDirectory(string pDirectoryPath)
        {
            return Directory.Exists(pDirectoryPath);
        }

        public bool DeleteDirectory(string pDirectoryPath, bool pRecursive)
        {
            bool result = false;

            try
            {
                // With pRecursive false, a directory that still holds entries makes this throw.
                Directory.Delete(pDirectoryPath, pRecursive);

                result = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // A bare throw keeps the original stack trace, so callers see the real failure
                // after it is logged.
                throw;
            }

            return result;
        }

        public bool CreateDirectory(string pDirectoryPath)
        {
            bool result = false;

            try
            {
                // Missing parent directories are created too, and an existing directory is not an
                // error.
                Directory.CreateDirectory(pDirectoryPath);
                result = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

            return result;
        }

        public string[] GetDirectories(string pDirectoryPath)
        {
            string[] result = null;

            try
            {
                // Lists only immediate subdirectories, as full paths.
                result = Directory.GetDirectories(pDirectoryPath);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

            return result;
        }

        public string[] GetFiles(string pDirectoryPath)
        {
            string[] result = null;

            try
            {
                result = Directory.GetFiles(pDirectoryPath);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

            return result;
        }

        public bool DeleteFile(string pFullFilePath)
        {
            bool result = false;

            try
            {
                // A missing file does not throw here, so true does not prove that a file was
                // removed.
                File.Delete(pFullFilePath);
                result = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

            return result;
        }

        public bool MoveFile(string pSourceFullFilePath, string pDestinationFullFilePath)
        {
            bool result = false;

            try
            {
                // Throws if the destination file already exists.
                File.Move(pSourceFullFilePath, pDestinationFullFilePath);
                result = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

            return result;
        }
    }


}
