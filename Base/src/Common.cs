using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Base
{
    /// <summary>Names the program's parts share (brought in by `using static Base.Common`).</summary>
    public static class Common
    {
        /// <summary>The program's name, the caption of its messages.</summary>
        public static string Title => Assembly.GetEntryAssembly()?.GetName().Name ?? "";

        /// <summary>Set when the history (the data) may be read.</summary>
        public static readonly ManualResetEvent dbAccess = new ManualResetEvent(false);
    }
}

namespace Base.Books
{
    public static class BookmarkWorks
    {
        /// <summary>The genre the library's book list is opened at, or null.</summary>
        public static string Bookmark { get; set; }
    }
}

namespace Base.Series
{
    /// <summary>Series names kept once each, by number.</summary>
    public static class SeriesStorage
    {
        static readonly List<string> names = new List<string>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>The number of the series, given the next one when it is new.</summary>
        public static int id(string name)
        {
            name = name ?? "";
            lock (names)
            {
                if (!ids.TryGetValue(name, out int n))
                {
                    ids[name] = n = names.Count;
                    names.Add(name);
                }
                return n;
            }
        }

        public static string name(int id)
        {
            lock (names)
                return id >= 0 && id < names.Count ? names[id] : "";
        }
    }
}
