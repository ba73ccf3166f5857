using System;

namespace Base
{
    /// <summary>
    /// The fields of a book's index line, in the order of the line; fields are divided by the
    /// char 4 separator. The first 14 are the fields of a common INPX line, Folder and LibId are
    /// inserted before the last one, and publisher ("publisher;city;year;") ends the line.
    /// book and bookbody lie past the end of the line; a record fills them itself.
    /// </summary>
    public enum desc
    {
        author, genre, title, seria, seriaNum, fileName, size, Uid, del, ext, date, lang, rate, keywords, Folder, LibId, publisher,
        book, bookbody,
        // other names the parts use for the same fields (the editor's sort columns among them)
        ocena = genre, file = fileName, folder = Folder, rating = rate, fileType = ext
    }

    /// <summary>How index lines are joined with the records.</summary>
    public enum initMode
    {
        sync, appendToEdit, restoreBooks, makeNewInpx, onPaste, setdata, setdpdata, cleardata, clearedit, clearrecord
    }

    /// <summary>
    /// none: not read yet; processed: read, but no book data came of it (an error);
    /// book: read from the book; bookAndAnno: read, with the annotation kept in the record.
    /// </summary>
    public enum recordStatus
    {
        none, processed, book, bookAndAnno
    }

    public static class recordStatusExt
    {
        public static bool HasRecord(this recordStatus status) => status == recordStatus.book || status == recordStatus.bookAndAnno;
    }

    /// <summary>Options for opening a book file (the union of what the parts pass).</summary>
    [Flags]
    public enum RecOpt
    {
        None = 0, info = 1, nested = 2, onlybookstream = 4, Open = 8, Short = 0x10, KeepOpen = 0x20, Temp = 0x40,
        fb2 = 0x80, ann = 0x100, notFB2 = 0x200, rdr = 0x400, BinaryArray = 0x800, Def = 0x1000, Switch = 0x2000
    }

    public enum LOADSTATUS
    {
        OK, ERROR
    }
}
