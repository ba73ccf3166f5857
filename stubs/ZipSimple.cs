// Stand-in for ZipArc.ZipSimple, a small ZipStorer-like zip class that no package registry serves.
// Written from its callers (003_LParser's InpxMaker and Inp, 002_LightLib's ArchiveScanner) over
// System.IO.Compression: it lists an archive's central directory and builds an archive in memory
// that is then saved to a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace ZipArc
{
    public class ZipSimple : IDisposable
    {
        public enum Compression { Store, Deflate }

        public class ZipFileEntry
        {
            public string FilenameInZip { get; set; }
            public Compression Method { get; set; }
            public DateTime ModifyTime { get; set; }
            public string Comment { get; set; }
            internal byte[] Data;
        }

        private ZipArchive archive;
        private Stream output;
        private bool leaveOpen;
        private readonly List<ZipFileEntry> added = new List<ZipFileEntry>();
        private byte[] built;

        public bool EncodeUTF8 { get; set; }
        public string Comment { get; set; }

        /// <summary>The entries of an opened archive, or those added to a created one.</summary>
        public List<ZipFileEntry> Entries => archive != null ? ReadCentralDir() : added;

        public static ZipSimple Open(string path, FileAccess access)
        {
            var zip = new ZipSimple();
            zip.archive = ZipFile.OpenRead(path);
            zip.Comment = zip.archive.Comment;
            return zip;
        }

        public static ZipSimple Create(Stream stream, string comment, bool leaveOpen)
        {
            return new ZipSimple { output = stream, Comment = comment, leaveOpen = leaveOpen };
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            return archive.Entries.Select(e => new ZipFileEntry
            {
                FilenameInZip = e.FullName,
                ModifyTime = e.LastWriteTime.DateTime,
                Comment = e.Comment
            }).ToList();
        }

        public void AddStream(Compression method, string filenameInZip, Stream source, DateTime modTime, string comment)
        {
            var ms = new MemoryStream();
            source.CopyTo(ms);
            lock (added)
            {
                built = null;
                added.Add(new ZipFileEntry { FilenameInZip = filenameInZip, Method = method, ModifyTime = modTime, Comment = comment, Data = ms.ToArray() });
            }
        }

        /// <summary>
        /// Writes the entries added so far to a zip file. A path that ends in a folder separator
        /// names a folder: it is created and the archive is written there as "last.inpx".
        /// </summary>
        public void Save(string filePath)
        {
            if (filePath.EndsWith("\\") || filePath.EndsWith("/"))
            {
                Directory.CreateDirectory(filePath);
                filePath = Path.Combine(filePath, "last.inpx");
            }
            File.WriteAllBytes(filePath, Build());
        }

        /// <summary>The archive of the entries added so far, compressed once however often it is written.</summary>
        private byte[] Build()
        {
            if (built != null)
                return built;
            var target = new MemoryStream();
            using (var zip = new ZipArchive(target, ZipArchiveMode.Create, true, EncodeUTF8 ? Encoding.UTF8 : null))
            {
                if (!string.IsNullOrEmpty(Comment))
                    zip.Comment = Comment;
                foreach (var item in added)
                {
                    var entry = zip.CreateEntry(item.FilenameInZip, item.Method == Compression.Store ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
                    entry.LastWriteTime = item.ModifyTime;
                    if (item.Comment != null)
                        entry.Comment = item.Comment;
                    using (var s = entry.Open())
                        s.Write(item.Data, 0, item.Data.Length);
                }
            }
            return built = target.ToArray();
        }

        /// <summary>Closes the archive; a created one is first written to its stream.</summary>
        public void Close(bool flush)
        {
            if (output != null && added.Count > 0)
                output.Write(Build());
            if (output != null && !leaveOpen)
                output.Dispose();
            archive?.Dispose();
            archive = null;
            output = null;
        }

        public void Dispose() => Close(true);
    }
}
