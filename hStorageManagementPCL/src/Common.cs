/*
 * A static facade routes file and directory work through one platform-specific IStreamManager kept
 * in a shared static field. SetSpecificPlatformStreamManager must run first. Until then most
 * members return null or false without touching storage, while ExistsDirectory and MoveFile throw
 * NullReferenceException. DeleteFile checks existence before deleting and reports true when the
 * file is already absent, and MoveFile logs any failure before rethrowing it. Two settable static
 * properties also hold a startup path and a validation manager for the rest of the program.
 */
using System.IO;

using velveVex;


namespace hStorageManagementPCL
{

    public static class Common
    {

        //
        //================================================================================================
        //
        static ILog _Log = LogManager.GetLogger("hStorageManagement.Common");
        //
        //================================================================================================
        //

        //
        //================================================================================================
        //
        static IStreamManager _StreamManager = null;
        //
        //================================================================================================
        // set the streamManager
        //================================================================================================
        //
        public static void SetSpecificPlatformStreamManager(IStreamManager pManager)
        {
            // There is no null check, so passing null returns the class to its unset state, where
            // readers come back null and Exists, Create and Delete return false.
            _StreamManager = pManager;
        }
        //
        //================================================================================================
        // Get a Stream reader
        //================================================================================================
        //
        public static TextReader GetStreamReader(string pPath)
        {
            // Callers must handle a null reader, which is what they get when no manager has been
            // set.
            if (_StreamManager == null)
            {
                return null;
            }
            else
            {
                return _StreamManager.GetStreamReader(pPath);
            }
        }
        //
        //================================================================================================
        // 
        //================================================================================================
        //
        public static TextWriter GetStreamWriter(string pPath)
        {
            // Like GetStreamReader, this returns null instead of a writer when no manager is set,
            // so callers must check before writing.
            if (_StreamManager == null)
            {
                return null;
            }
            else
            {
                return _StreamManager.GetStreamWriter(pPath);
            }

        }
        //
        //================================================================================================
        // Exists File
        //================================================================================================
        //
        public static bool ExistsFile(string pFileFullPath)
        {
            // With no manager, a file is reported as absent rather than raising an error.
            if (_StreamManager == null)
            {
                return false;
            }
            else
            {
                return _StreamManager.ExistsFile(pFileFullPath);
            }
        }
        //
        //================================================================================================
        // Exists Directory 
        //================================================================================================
        //
        public static bool ExistsDirectory(string pDirectoryPath)
        {
            // Like MoveFile, and unlike the other members, this one throws when no manager is
            // set instead of returning a fallback value.
            if (_StreamManager == null)
            {
                throw new System.NullReferenceException();
            }
            else
            {
                return _StreamManager.ExistsDirectory(pDirectoryPath);
            }
        }
        //
        //================================================================================================
        // Delete Directory 
        //================================================================================================
        //
        public static bool DeleteDirectory(string pDirectoryPath, bool pRecursive)
        {
            if (_StreamManager == null)
            {
                // A false result can mean either that no manager is set or that the manager
                // failed, and callers cannot tell which.
                return false;
            }
            else
            {
                return _StreamManager.DeleteDirectory(pDirectoryPath, pRecursive);
            }
        }
        //
        //================================================================================================
        // Create Directory 
        //================================================================================================
        //
        public static bool CreateDirectory(string pDirectoryPath)
        {
            if (_StreamManager == null)
            {
                return false;
            }
            else
            {
                return _StreamManager.CreateDirectory(pDirectoryPath);
            }
        }
        //
        //================================================================================================
        // 
        //================================================================================================
        //
        public static string[] GetDirectories(string pDirectoryPath)
        {
            if (_StreamManager == null)
            {
                // With no manager this gives null, not an empty array, so callers that loop over
                // the result must test for null first.
                return null;
            }
            else
            {
                return _StreamManager.GetDirectories(pDirectoryPath);
            }
        }
        //
        //================================================================================================
        // 
        //================================================================================================
        //
        public static string[] GetFiles(string pDirectoryPath)
        {
            if (_StreamManager == null)
            {
                // As with GetDirectories, the result is null rather than an empty array when no
                // manager is set.
                return null;
            }
            else
            {
                return _StreamManager.GetFiles(pDirectoryPath);
            }
        }

        //
        //================================================================================================
        // 
        //================================================================================================
        //
        public static bool DeleteFile(string pFullFilePath)
        {
            // This default is returned unchanged when no manager is set.
            bool _R = false;

            if (_StreamManager == null)
            {
                return _R;
            }
            else
            {
                // Existence is checked first so that deleting a missing file counts as success.
                // For example, deleting the same path twice returns the manager's result the first
                // time and true the second time.
                if (_StreamManager.ExistsFile(pFullFilePath))
                {
                    _R = _StreamManager.DeleteFile(pFullFilePath);
                }
                else
                {
                    _R = true;
                }
                return _R;
            }
        }

        //
        //================================================================================================
        // 
        //================================================================================================
        //
        public static bool MoveFile(string pSourceFullFilePath, string pDestinationFullFilePath)
        {
            bool _R = false;
            try
            {
                if (_StreamManager == null)
                {
                    // This is thrown inside the outer try, so the outer catch logs it once before
                    // it reaches the caller.
                    throw new System.NullReferenceException();
                }

                try
                {
                    _R = _StreamManager.MoveFile(pSourceFullFilePath, pDestinationFullFilePath);
                }
                catch (System.Exception ex)
                {
                    // A manager exception is logged here and logged again by the outer catch,
                    // because the rethrow passes through both handlers.
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
            // This is reached only when the manager returned normally, so the value is whatever
            // MoveFile reported.
            return _R;
        }

        /// <summary>
        /// Any caller can set these two properties, and nothing in this class reads them.
        /// </summary>
        public static string ApplicationStartupPath { get; set; }
        public static hAdvancedDataValidationManager AdvancedDataValidationManager { get; set; }

    }

}
