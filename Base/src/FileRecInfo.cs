using System.IO;

namespace Base
{
    /// <summary>
    /// The book's description for the preview and info pages: an FB2 book describes itself, any
    /// book may have a description file (.fbd) of the same name beside it.
    /// </summary>
    public partial class FileRec
    {
        FileRec fbd;
        bool fbdSought;

        /// <summary>The name handed to the preview with XMLError; set by SetOption.</summary>
        public string previewMessage;

        /// <summary>
        /// The options that choose the data: with notFB2 the description is read from the
        /// description file even for an FB2 book; with fb2 getExportOrDecodeStream gives the
        /// description file when there is one.
        /// </summary>
        public RecOpt filter { get; private set; }

        public bool exists => ExistsOnDisk;
        public string Extension => bookExt;
        public bool IsFB2 => bookExt.ToLowerInvariant() == ".fb2";

        /// <summary>The description file beside the book, or null.</summary>
        public FileRec description
        {
            get
            {
                if (!fbdSought && bookName != null)
                {
                    fbdSought = true;
                    var rec = new FileRec(sys.GetDirectoryName(bookName) + "\\" + sys.GetFileNameWithoutExtension(bookName) + ".fbd");
                    fbd = rec.ExistsOnDisk ? rec : null;
                }
                return fbd;
            }
        }

        public bool HasFbd => description != null;

        FileRec xmlRec => (filter & RecOpt.notFB2) == 0 && IsFB2 ? (ExistsOnDisk ? this : null) : description;

        /// <summary>The name of the FB2 data that describes the book: the book or its description file; null when there is none.</summary>
        public string XML => xmlRec?.bookName;

        /// <summary>The FB2 book's data, while the book itself is its description; else null.</summary>
        public Stream BookStream => xmlRec == this ? copy(bookStream) : null;

        /// <summary>The data of XML, or the error met when there is none.</summary>
        public object XMLError => copy(xmlRec?.bookStream) ?? (object)(ErrorMsg ?? "Нет описания: " + fullName);

        public void setFilter(RecOpt options) => filter = options;

        public void SetOption(RecOpt option)
        {
            filter |= option;
            previewMessage = XML;
        }

        /// <summary>The data chosen by filter, as a new stream; null when it can't be read.</summary>
        public Stream getExportOrDecodeStream() => copy(((filter & RecOpt.fb2) != 0 ? description ?? this : this).bookStream);

        static MemoryStream copy(MemoryStream data) => data == null ? null : new MemoryStream(data.ToArray());
    }
}
