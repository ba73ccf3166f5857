namespace LParser.Model
{
    /// <summary>The INP line layout; zip mode (one .inp per top-level archive) writes inp15 lines.</summary>
    public enum InpType { inp15, inp17, zip = inp15 }

    public enum InpxStatus { Full, Search, working, sourceVersion }

    /// <summary>How a folder name is built; saved as a number, so 0 is the default mode.</summary>
    public enum MarkFolderState { bookid, time, shorttime, number = bookid }

    public enum SeqPriorityState { all, first }
}
