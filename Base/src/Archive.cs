using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Base
{
    /// <summary>
    /// An entry of an archive; Key is its path inside the archive with '\' as separator. A folder
    /// listed by getFolders has a Key and no data.
    /// </summary>
    public class EntryBase
    {
        internal ZipArchiveEntry entry;

        public string Key { get; }

        public long Size => entry?.Length ?? 0;

        internal EntryBase(string key, ZipArchiveEntry entry = null)
        {
            Key = key;
            this.entry = entry;
        }

        /// <summary>A copy of the entry's data in memory, or null when it can't be read.</summary>
        public MemoryStream GetMemStream()
        {
            try
            {
                var ms = new MemoryStream();
                using (var s = entry.Open())
                    s.CopyTo(ms);
                ms.Position = 0;
                return ms;
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A zip archive with its files listed by folder.
    /// </summary>
    public class ArchiveBase : IDisposable
    {
        ZipArchive zip;
        internal List<EntryBase> files = new List<EntryBase>();
        SortedSet<string> folders = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);

        public string archiveFileName { get; }

        /// <summary>Opens from data when given, else from the file; throws when it is no zip.</summary>
        internal ArchiveBase(string path, Stream data, bool update)
        {
            archiveFileName = path;
            zip = data != null ? new ZipArchive(data, ZipArchiveMode.Read) : ZipFile.Open(path, update ? ZipArchiveMode.Update : ZipArchiveMode.Read);
            foreach (var e in zip.Entries)
            {
                string key = sys.TrimSeparator(e.CorrectName());
                bool isFolder = e.FullName.EndsWith("/") || e.FullName.EndsWith("\\");
                if (key != "" && !isFolder)
                    files.Add(new EntryBase(key, e));
                for (string dir = isFolder ? key : sys.GetDirectoryName(key); dir != ""; dir = sys.GetDirectoryName(dir))
                    folders.Add(dir);
            }
        }

        /// <summary>A file named *.zip opened as an archive, or null.</summary>
        public static ArchiveBase OpenZipArchive(string path, bool update)
        {
            if (!IsZip(path))
                return null;
            try { return new ArchiveBase(path, null, update); }
            catch { return null; }
        }

        /// <summary>The archive at path, or in data when data is given; null when it can't be opened.</summary>
        public static ArchiveBase OpenArchive(string path, Stream data)
        {
            try { return new ArchiveBase(path, data, false); }
            catch { return null; }
        }

        internal static bool IsZip(string path) => string.Equals(sys.GetExtension(path), ".zip", StringComparison.OrdinalIgnoreCase);

        /// <summary>The files that lie right in the folder ("" is the archive's root).</summary>
        public List<EntryBase> getFiles(string folder)
        {
            folder = sys.TrimSeparator(folder);
            return files.Where(f => string.Equals(sys.GetDirectoryName(f.Key), folder, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>Every folder of the archive, each parent before its subfolders.</summary>
        public List<EntryBase> getFolders() => folders.Select(d => new EntryBase(d)).ToList();

        public EntryBase FindEntry(string name)
        {
            name = sys.TrimSeparator(name).Replace('/', '\\');
            return files.FirstOrDefault(f => string.Equals(f.Key, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Closes the archive. The listed entries are kept for getFiles unless clear is true;
        /// their data can no longer be read.
        /// </summary>
        public void Dispose(bool clear)
        {
            zip?.Dispose();
            zip = null;
            if (clear)
                files.Clear();
        }

        public void Dispose() => Dispose(true);
    }

    /// <summary>
    /// A zip read by entry names. Opening never throws: a failure is told by HasError and
    /// ErrorMessage.
    /// </summary>
    public class ZipAlt : IDisposable
    {
        ArchiveBase arc;

        public bool HasError { get; private set; }
        public string ErrorMessage { get; private set; }
        public bool IsEmpty => arc == null || arc.files.Count == 0;

        public static ZipAlt getZipAlt(string path, bool update)
        {
            var alt = new ZipAlt();
            try
            {
                alt.arc = new ArchiveBase(path, null, update);
            }
            catch (Exception e)
            {
                alt.HasError = true;
                alt.ErrorMessage = e.Message;
            }
            return alt;
        }

        /// <summary>The paths of the files that lie right in the folder.</summary>
        public IEnumerable<string> getFiles(string folder) => arc?.getFiles(folder).Select(e => e.Key) ?? Enumerable.Empty<string>();

        public IEnumerable<string> getFolders() => arc?.getFolders().Select(e => e.Key) ?? Enumerable.Empty<string>();

        /// <summary>The paths of the files with that extension, in any folder.</summary>
        public IEnumerable<string> GetEntries(string extension) =>
            arc?.files.Where(e => string.Equals(sys.GetExtension(e.Key), extension, StringComparison.OrdinalIgnoreCase)).Select(e => e.Key) ?? Enumerable.Empty<string>();

        public Stream getStream(string name) => arc?.FindEntry(name)?.GetMemStream();

        public long? getEntrySize(string name) => arc?.FindEntry(name)?.Size;

        public void Dispose() => arc?.Dispose();
    }
}
