using System.Collections.Generic;
using System.Linq;
using Base.FB2Library.HeaderItems;

namespace LightLib
{
    public partial class InfoMode
    {
        // The description's lists as one line each; null for an empty list, so InfoAdd skips it.

        static string JoinOrNull(IEnumerable<string> parts)
        {
            var s = string.Join(", ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
            return s == "" ? null : s;
        }

        string FormatAuthors(IEnumerable<AuthorType> authors) => authors == null ? null : JoinOrNull(authors.Select(a => a.ToString()));

        /// <summary>"Name #number" each.</summary>
        string FormatSequences(IEnumerable<SequenceType> sequences) =>
            sequences == null ? null : JoinOrNull(sequences.Select(s => s.Number == null ? s.Name : s.Name + " #" + s.Number));

        string FormatUrls(IEnumerable<string> urls) => urls == null ? null : JoinOrNull(urls);
    }
}
