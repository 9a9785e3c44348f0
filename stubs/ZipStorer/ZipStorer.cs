// Stand-in for the ZipStorer library (a single-file zip class that NuGet does not serve): only the
// members SelbeBex's ZipFileCompression calls, handing the work on to System.IO.Compression.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

public class ZipStorer
{
    public enum Compression { Store, Deflate }

    public class ZipFileEntry
    {
        public string FilenameInZip;
        internal ZipArchiveEntry Entry;
    }

    private readonly ZipArchive _Archive;

    private ZipStorer(string pFilename, FileMode pFileMode, ZipArchiveMode pMode)
    {
        _Archive = new ZipArchive(new FileStream(pFilename, pFileMode), pMode);
    }

    /// <summary>Creates a new zip file (the archive comment is not kept).</summary>
    public static ZipStorer Create(string pFilename, string pComment)
    {
        return new ZipStorer(pFilename, FileMode.Create, ZipArchiveMode.Create);
    }

    /// <summary>Opens a zip file: FileAccess.Read to extract, Write (or ReadWrite) to add entries.</summary>
    public static ZipStorer Open(string pFilename, FileAccess pAccess)
    {
        return new ZipStorer(pFilename, FileMode.Open, pAccess == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update);
    }

    /// <summary>Adds a file under the given name; '\' in the name becomes the zip separator '/'.</summary>
    public void AddFile(Compression pMethod, string pPathname, string pFilenameInZip, string pComment)
    {
        ZipArchiveEntry vEntry = _Archive.CreateEntry(pFilenameInZip.Replace('\\', '/'),
            pMethod == Compression.Store ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
        vEntry.LastWriteTime = File.GetLastWriteTime(pPathname);
        using (Stream vSource = File.OpenRead(pPathname))
        using (Stream vTarget = vEntry.Open())
        {
            vSource.CopyTo(vTarget);
        }
    }

    /// <summary>The entries of the zip file.</summary>
    public List<ZipFileEntry> ReadCentralDir()
    {
        List<ZipFileEntry> vResult = new List<ZipFileEntry>();
        foreach (ZipArchiveEntry vEntry in _Archive.Entries)
            vResult.Add(new ZipFileEntry { FilenameInZip = vEntry.FullName, Entry = vEntry });
        return vResult;
    }

    /// <summary>Extracts an entry to a file, creating its folder; a folder entry only creates the folder.</summary>
    public bool ExtractFile(ZipFileEntry pEntry, string pFilename)
    {
        string vFolder = Path.GetDirectoryName(pFilename);
        if (!string.IsNullOrEmpty(vFolder) && !Directory.Exists(vFolder))
            Directory.CreateDirectory(vFolder);
        if (pEntry.FilenameInZip.EndsWith("/"))
            return true;
        using (Stream vSource = pEntry.Entry.Open())
        using (Stream vTarget = File.Create(pFilename))
        {
            vSource.CopyTo(vTarget);
        }
        File.SetLastWriteTime(pFilename, pEntry.Entry.LastWriteTime.DateTime);
        return true;
    }

    /// <summary>Writes the central directory and closes the file.</summary>
    public void Close()
    {
        _Archive.Dispose();
    }
}
