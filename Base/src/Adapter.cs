using System;
using System.IO;
using System.Linq;

namespace Base
{
    /// <summary>Opens books for the preview pane, the built-in reader and saving.</summary>
    public static class Adapter
    {
        /// <summary>The book types (extensions) the built-in reader opens.</summary>
        internal static readonly string[] readerTypes = { "fb2", "epub", "txt" };

        static string type(string name) => sys.TrimPoint(sys.GetExtension(name)).ToLowerInvariant();

        /// <summary>
        /// The preview of the book at name (on disk or in a zip), read from data when given. The
        /// book's own path (inside its zip) is handed back through name; see PreviewBase for errors.
        /// </summary>
        public static PreviewBase getPreview(ref string name, Stream data = null)
        {
            if (data == null)
            {
                var rec = new FileRec(name);
                if (rec.bookStream == null)
                    return new PreviewBase(ref name, rec.ErrorMsg);
                name = rec.bookName;
                data = rec.bookStream;
            }
            return new PreviewBase(ref name, data);
        }

        public static bool HasReader(string bookName) => readerTypes.Contains(type(bookName));

        /// <summary>A built-in reader for the book's type, or null.</summary>
        public static IReader getReader(string bookName) => HasReader(bookName) ? ReaderFactory.Create(type(bookName) + "Reader") : null;

        /// <summary>
        /// The data of the file at path, on disk or in a zip, or null. With unpack a zip that holds
        /// the book alone gives the book; without it a file on disk is given as it is.
        /// </summary>
        public static Stream getStream(string path, bool unpack)
        {
            if (!unpack && File.Exists(path))
                return new MemoryStream(File.ReadAllBytes(path));
            return new FileRec(path).bookStream;
        }
    }

    /// <summary>A book's file as the info page reads it.</summary>
    public class RecordInfo
    {
        public FileRec fileRec { get; }
        public string fileName => sys.GetFileName(fileRec.bookName ?? fileRec.fullName);

        public RecordInfo(FileRec rec) { fileRec = rec; }
    }
}
