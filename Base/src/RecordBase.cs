using System;
using System.Globalization;
using System.Linq;

namespace Base
{
    /// <summary>
    /// Reads and writes the fields of a book's index line (see desc).
    /// </summary>
    public partial class RecordBase
    {
        const char separator = '\u0004';

        /// <summary>
        /// Start and length of a field in the line; a field past the end of the line gives
        /// start -1 and length 0.
        /// </summary>
        public static void lineStartLen(string line, desc id, out int start, out int len)
        {
            line = line ?? "";
            start = 0;
            len = 0;
            for (int i = 0; i < (int)id; i++)
            {
                int p = line.IndexOf(separator, start);
                if (p < 0)
                {
                    start = -1;
                    return;
                }
                start = p + 1;
            }
            int end = line.IndexOf(separator, start);
            len = (end < 0 ? line.Length : end) - start;
        }

        public static string DescToString(string line, desc id)
        {
            lineStartLen(line, id, out int start, out int len);
            return start < 0 ? "" : line.Substring(start, len);
        }

        /// <summary>
        /// Replaces the field; a field past the end of the line is reached by adding separators.
        /// </summary>
        public static void WriteToLine(ref string line, desc id, string value)
        {
            line = line ?? "";
            lineStartLen(line, id, out int start, out int len);
            if (start < 0)
            {
                line += new string(separator, (int)id - line.Count(c => c == separator));
                start = line.Length;
            }
            line = line.Remove(start, len).Insert(start, value ?? "");
        }

        /// <summary>
        /// The key of a line is the book's file name: the file field with the extension field
        /// after a point. A line without a file name has the key "".
        /// </summary>
        public static string getKey(string line)
        {
            string name = DescToString(line, desc.fileName).Trim();
            if (name == "")
                return "";
            string ext = sys.TrimPoint(DescToString(line, desc.ext));
            return ext == "" ? name : name + "." + ext;
        }

        /// <summary>Part idx of a publisher value "publisher;city;year;", or "".</summary>
        public static string getPublisherIndex(string line, int idx)
        {
            var parts = (line ?? "").Split(';');
            return idx < parts.Length ? parts[idx].Trim() : "";
        }

        /// <summary>Authors "Last,First,Middle:" as "Last First Middle" each.</summary>
        public static string[] AuthorNames(string value) => value.Split(':')
            .Select(a => string.Join(" ", a.Split(',').Select(s => s.Trim()).Where(s => s != ""))).Where(a => a != "").ToArray();

        /// <summary>
        /// The value of a field as it is shown: authors "Last,First,Middle:" as
        /// "Last First Middle, ...", genre codes as their titles, the publisher parts joined by
        /// ", ", and rate "0" (no rate) as empty.
        /// </summary>
        public static object Display(string value, desc id)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            switch (id)
            {
                case desc.author:
                    return string.Join(", ", AuthorNames(value));
                case desc.genre:
                    return new GenresCollection(value).ToString();
                case desc.publisher:
                    return string.Join(", ", value.Split(';').Select(s => s.Trim()).Where(s => s != ""));
                case desc.rate:
                    return value == "0" ? "" : value;
            }
            return value;
        }

        /// <summary>
        /// Turns a shown value back into the form of the line. On a wrong value it returns false
        /// and leaves the message in value.
        /// </summary>
        public static bool DisplayToInp(desc id, ref string value)
        {
            value = (value ?? "").Trim();
            switch (id)
            {
                case desc.author:
                    value = string.Concat(value.Split(',').Select(a => string.Join(",", a.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))).Where(a => a != "").Select(a => a + ":"));
                    break;
                case desc.seriaNum:
                case desc.size:
                case desc.Uid:
                case desc.LibId:
                case desc.rate:
                    if (!long.TryParse(value, out long n) || n < 0)
                    {
                        value = "Нужно целое число: " + value;
                        return false;
                    }
                    value = n.ToString();
                    break;
                case desc.date:
                    if (!DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime d))
                    {
                        value = "Нужна дата: " + value;
                        return false;
                    }
                    value = d.ToString("yyyy-MM-dd");
                    break;
            }
            return true;
        }
    }
}
