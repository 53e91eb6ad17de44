// Stand-in for Microsoft.Deployment.Compression.Cab (WiX DTF): CabInfo, ArchiveProgressEventArgs and
// CompressionLevel, only as 008 BD/BackupClasses/Backup.cs calls them. Windows' cabinet.dll is not
// available under Mono, so the packing is handed on to System.IO.Compression: the ".bak" file written
// by PackFiles is a zip archive, not a real cabinet.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Microsoft.Deployment.Compression
{
    /// <summary>Compression level of a new archive.</summary>
    public enum CompressionLevel
    {
        Min
    }

    /// <summary>Progress of the file being packed or unpacked.</summary>
    public class ArchiveProgressEventArgs : EventArgs
    {
        public ArchiveProgressEventArgs(long fileBytesProcessed, long totalFileBytes)
        {
            FileBytesProcessed = fileBytesProcessed;
            TotalFileBytes = totalFileBytes;
        }

        public long FileBytesProcessed { get; }

        public long TotalFileBytes { get; }
    }
}

namespace Microsoft.Deployment.Compression.Cab
{
    /// <summary>An archive file on disk.</summary>
    public class CabInfo
    {
        private readonly string path;

        public CabInfo(string path)
        {
            this.path = path;
        }

        /// <summary>Packs the files into a new archive (replacing an existing one). The entries are named
        /// fileNames, or the source files' own names when fileNames is null.</summary>
        public void PackFiles(string sourceDirectory, IList<string> sourceFileNames, IList<string> fileNames,
            CompressionLevel compLevel, EventHandler<ArchiveProgressEventArgs> progressHandler)
        {
            using (ZipArchive zip = new ZipArchive(new FileStream(path, FileMode.Create), ZipArchiveMode.Create))
            {
                for (int i = 0; i < sourceFileNames.Count; i++)
                {
                    string source = sourceDirectory == null ? sourceFileNames[i] : Path.Combine(sourceDirectory, sourceFileNames[i]);
                    string name = fileNames == null ? Path.GetFileName(sourceFileNames[i]) : fileNames[i];
                    using (Stream input = File.OpenRead(source))
                    using (Stream output = zip.CreateEntry(name, System.IO.Compression.CompressionLevel.Fastest).Open())
                        Copy(input, output, input.Length, progressHandler);
                }
            }
        }

        /// <summary>Extracts every file of the archive into destDirectory, overwriting files there.</summary>
        public void Unpack(string destDirectory, EventHandler<ArchiveProgressEventArgs> progressHandler)
        {
            using (ZipArchive zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    using (Stream input = entry.Open())
                    using (Stream output = new FileStream(Path.Combine(destDirectory, entry.FullName), FileMode.Create))
                        Copy(input, output, entry.Length, progressHandler);
                }
            }
        }

        /// <summary>True when the file is an archive this class can read.</summary>
        public bool IsValid()
        {
            using (Stream stream = File.OpenRead(path))
            {
                try
                {
                    new ZipArchive(stream, ZipArchiveMode.Read).Dispose();
                    return true;
                }
                catch (InvalidDataException)
                {
                    return false;
                }
            }
        }

        private void Copy(Stream input, Stream output, long total, EventHandler<ArchiveProgressEventArgs> progressHandler)
        {
            byte[] buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
                done += read;
                progressHandler?.Invoke(this, new ArchiveProgressEventArgs(done, total));
            }
        }
    }
}
