/*
 * Builds zip archives from a list of files or from a whole folder tree, and extracts an archive
 * into a folder, through ZipStorer. Both compress paths first create the archive's folder if
 * needed. They then either delete an existing archive and create a new one or, when appending,
 * open it for writing. Every entry is added with Deflate and an empty comment, and the archive is
 * closed in a finally block. Folder compression recurses through AddFolderOnZip, building entry
 * names from a growing relative path. Extraction checks each entry's resolved path against the
 * destination before writing it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace SelbeBex.Statics
{
    public static class ZipFileCompression
    {

        /// <summary>
        /// Replaces any existing archive rather than appending to it.
        /// </summary>
        public static void CompressFiles(string pZipFullFileName, params string[] pFiles)
        {
            try
            {
                CompressFiles(pZipFullFileName, false, pFiles);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public static void CompressFiles(string pZipFullFileName, bool pAppend, params string[] pFiles)
        {
            try
            {
                // The archive's folder is created first; a bare file name has an empty directory
                // part, so nothing is created and the working directory is used.
                string vZipFolder = Path.GetDirectoryName(pZipFullFileName);
                if (!string.IsNullOrEmpty(vZipFolder) && !Directory.Exists(vZipFolder))
                    Directory.CreateDirectory(vZipFolder);

                ZipStorer vZipStorer;
                if (File.Exists(pZipFullFileName))
                {
                    // Without append, an existing archive is deleted and rebuilt; with append, it
                    // is opened for writing so that entries can be added to it.
                    if (!pAppend)
                    {
                        File.Delete(pZipFullFileName);
                        vZipStorer = ZipStorer.Create(pZipFullFileName, "");
                    }
                    else
                    {
                        vZipStorer = ZipStorer.Open(pZipFullFileName, FileAccess.Write);
                    }
                }
                else
                {
                    vZipStorer = ZipStorer.Create(pZipFullFileName, "");
                }
                try
                {
                    for (int idx = 0; idx < pFiles.Length; idx++)
                    {
                        vZipStorer.AddFile(ZipStorer.Compression.Deflate, pFiles[idx], Path.GetFileName(pFiles[idx]), "");
                    }
                }
                finally
                {
                    // Close writes the central directory; it runs even when AddFile throws, so the
                    // file is released.
                    vZipStorer.Close();
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Replaces any existing archive and places entries under the folder's own name.
        /// </summary>
        public static void CompressFolder(string pZipFullFileName, string pFolderPath)
        {
            try
            {
                CompressFolder(pZipFullFileName, false, pFolderPath, true);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public static void CompressFolder(string pZipFullFileName, string pFolderPath, bool pIncludeFolderName)
        {
            try
            {
                CompressFolder(pZipFullFileName, false, pFolderPath, pIncludeFolderName);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public static void CompressFolder(string pZipFullFileName, bool pAppend, string pFolderPath, bool pIncludeFolderName)
        {
            try
            {
                string vZipFolder = Path.GetDirectoryName(pZipFullFileName);
                if (!string.IsNullOrEmpty(vZipFolder) && !Directory.Exists(vZipFolder))
                    Directory.CreateDirectory(vZipFolder);
                ZipStorer vZipStorer;
                if (File.Exists(pZipFullFileName))
                {
                    if (!pAppend)
                    {
                        File.Delete(pZipFullFileName);
                        vZipStorer = ZipStorer.Create(pZipFullFileName, "");
                    }
                    else
                    {
                        vZipStorer = ZipStorer.Open(pZipFullFileName, FileAccess.Write);
                    }
                }
                else
                {
                    vZipStorer = ZipStorer.Create(pZipFullFileName, "");
                }
                string vFolderName = "";
                // With the name included, C:\data\logs gives entries like logs\a.txt and
                // logs\sub\b.txt; without it, the entries are a.txt and sub\b.txt.
                if (pIncludeFolderName)
                    vFolderName = new System.IO.DirectoryInfo(pFolderPath).Name;
                try
                {
                    AddFolderOnZip(pFolderPath, "", ref vZipStorer, vFolderName);
                }
                finally
                {
                    vZipStorer.Close();
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        public static void DecompressZipFile(string pZipFullFileName, string pDestinationPath)
        {
            try
            {
                if (!Directory.Exists(pDestinationPath))
                    Directory.CreateDirectory(pDestinationPath);

                // A trailing separator ('\' on Windows) is kept on the full path so that a sibling
                // such as "C:\out2" does not pass the prefix check for "C:\out".
                string vDestinationFullPath = Path.GetFullPath(pDestinationPath);
                if (!vDestinationFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    vDestinationFullPath += Path.DirectorySeparatorChar;

                ZipStorer vZipStorer = ZipStorer.Open(pZipFullFileName, FileAccess.Read);
                List<ZipStorer.ZipFileEntry> vZipEntryList = vZipStorer.ReadCentralDir();
                string vExtractFullPath;
                foreach (ZipStorer.ZipFileEntry vZipItem in vZipEntryList)
                {
                    // Path.Combine returns a rooted entry name unchanged, and '..' parts survive
                    // until GetFullPath, so the prefix check below catches both; forward slashes
                    // are turned into backslashes.
                    vExtractFullPath = Path.Combine(pDestinationPath, vZipItem.FilenameInZip).Replace('/', '\\');
                    if (!Path.GetFullPath(vExtractFullPath).StartsWith(vDestinationFullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        // The archive is closed before throwing; entries extracted before the
                        // rejected one stay on disk.
                        vZipStorer.Close();
                        throw new IOException("Zip entry is outside the destination folder: " + vZipItem.FilenameInZip);
                    }
                    vZipStorer.ExtractFile(vZipItem, vExtractFullPath);
                }
                vZipStorer.Close();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Walks pBaseFolder plus the relative pFolder (empty at the root), adding its files and
        /// then recursing depth-first into each subfolder; pFirstFolder is the optional top-level
        /// prefix, and every level writes into the one ref storer.
        /// </summary>
        private static void AddFolderOnZip(string pBaseFolder, string pFolder, ref ZipStorer pZip, string pFirstFolder)
        {
            try
            {
                string vFolder = "";
                string vFolderToAdd = "";
                if (pFolder != "")
                {
                    vFolder = Path.Combine(pBaseFolder, pFolder);
                    vFolderToAdd = pFolder + "\\";
                }
                else
                {
                    vFolder = pBaseFolder;
                }
                // A trailing backslash is added once so the prefix joins cleanly, e.g. "logs"
                // becomes "logs\".
                if (pFirstFolder != "" && pFirstFolder[pFirstFolder.Length - 1] != '\\')
                {
                    pFirstFolder += "\\";
                }
                string[] vFilesArray = Directory.GetFiles(vFolder);
                string[] vFolderArray = Directory.GetDirectories(vFolder);

                for (int i = 0; i < vFilesArray.Length; i++)
                {
                    // The entry name is prefix, then relative folder, then file name, e.g. "logs\"
                    // + "sub\deep\" + "x.txt"; folders without files add no entries.
                    pZip.AddFile(ZipStorer.Compression.Deflate, vFilesArray[i],
                        pFirstFolder + vFolderToAdd + Path.GetFileName(vFilesArray[i]), "");
                }
                for (int i = 0; i < vFolderArray.Length; i++)
                {
                    System.IO.DirectoryInfo vDi = new System.IO.DirectoryInfo(vFolderArray[i]);
                    // The child's relative path grows from this level's, e.g. "sub\" + "deep", so
                    // names stay relative to pBaseFolder.
                    AddFolderOnZip(pBaseFolder, vFolderToAdd + vDi.Name, ref pZip, pFirstFolder);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
    }


}
