using System;
using System.IO;
using System.IO.Compression;

namespace ServeToMe.Utility
{
    /// <summary>
    /// A zip file opened to be written (FileMode.Create) or read (FileMode.Open); entries are
    /// stored by file name alone.
    /// </summary>
    public class FileZipper : IDisposable
    {
        ZipArchive _archive;

        public FileZipper(string path, FileMode mode)
        {
            ZipArchiveMode archiveMode = (mode == FileMode.Open) ? ZipArchiveMode.Read : ZipArchiveMode.Create;
            _archive = new ZipArchive(new FileStream(path, mode), archiveMode);
        }

        public void AddFile(string path)
        {
            // The server may hold the file open, so it is read without locking it.
            using (Stream entry = _archive.CreateEntry(Path.GetFileName(path)).Open())
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                file.CopyTo(entry);
            }
        }

        public void Expand(string folder)
        {
            foreach (ZipArchiveEntry entry in _archive.Entries)
            {
                using (Stream source = entry.Open())
                using (FileStream file = File.Create(Path.Combine(folder, Path.GetFileName(entry.FullName))))
                {
                    source.CopyTo(file);
                }
            }
        }

        public void Dispose()
        {
            _archive.Dispose();
        }
    }
}
