using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Base
{
    /// <summary>An entry of a book's table of contents with its subentries.</summary>
    public class ContentItem
    {
        public string Title { get; set; }
        public List<ContentItem> Items { get; set; } = new List<ContentItem>();
    }

    /// <summary>
    /// What the preview pane shows of a book: its annotation, the pictures of its description,
    /// its table of contents, or a message.
    /// </summary>
    public class PreviewBase : IDisposable
    {
        public string Anno { get; set; }
        /// <summary>Anno is HTML (an annotation saved with its html attribute, or an EPUB's).</summary>
        public bool IsAnnoHtml { get; set; }
        /// <summary>The pictures that belong to the description: those the book's text doesn't show (the cover).</summary>
        public List<ImageInfo> Images { get; private set; } = new List<ImageInfo>();
        /// <summary>Every picture of the book.</summary>
        public List<ImageInfo> Pictures { get; private set; } = new List<ImageInfo>();
        public List<ContentItem> ContentList { get; set; } = new List<ContentItem>();
        public LOADSTATUS Status { get; set; }
        public string ErrorMessage { get; set; }
        public string Message { get; set; }

        public PreviewBase() { }

        /// <summary>
        /// Reads the preview of the book named name (its extension tells the format) from data:
        /// an FB2 or FB2 description (.fbd), an EPUB; of any other file only its name and size.
        /// data may instead be the error met getting the book (a string or an exception). On an
        /// error Status is ERROR, and the message is handed back through name too.
        /// </summary>
        public PreviewBase(ref string name, object data)
        {
            try
            {
                if (data is Stream stream)
                    read(name, stream);
                else
                {
                    Status = LOADSTATUS.ERROR;
                    ErrorMessage = (data as Exception)?.Message ?? data as string ?? "Нет данных: " + name;
                }
            }
            catch (Exception e)
            {
                Status = LOADSTATUS.ERROR;
                ErrorMessage = e.Message;
            }
            if (Status == LOADSTATUS.ERROR)
                name = ErrorMessage;
        }

        void read(string name, Stream stream)
        {
            switch (sys.GetExtension(name).ToLowerInvariant())
            {
                case ".fb2":
                case ".fbd":
                    FlowFb2.read(this, FlowFb2.Load(stream));
                    break;
                case ".epub":
                    var epub = new EpubSharp.EpubMeta(stream, name);
                    if (epub.Book == null)
                        throw new InvalidDataException("Не EPUB: " + sys.GetFileName(name));
                    Anno = epub.Description;
                    IsAnnoHtml = true;
                    break;
                default:
                    Message = sys.GetFileName(name) + ", " + stream.Length + " байт";
                    break;
            }
        }

        /// <summary>Empties the preview; the pictures themselves stay usable where they were taken.</summary>
        public void Clear()
        {
            Anno = Message = ErrorMessage = null;
            Images = new List<ImageInfo>();
            Pictures = new List<ImageInfo>();
            ContentList = new List<ContentItem>();
        }

        public void Dispose() => Clear();
    }

    /// <summary>Reads previews of FB2 books and of the FB2 fragments the editor saves.</summary>
    public static class FlowFb2
    {
        static readonly string[] textNames = { "p", "v", "subtitle", "text-author" };

        public static PreviewBase getPreview(ref string name, Stream data) => new PreviewBase(ref name, data);

        internal static XDocument Load(Stream stream) => XDocument.Load(stream);

        static IEnumerable<XElement> kids(XElement e, string name) => e?.Elements().Where(x => x.Name.LocalName == name) ?? Enumerable.Empty<XElement>();

        static XElement kid(XElement e, string name) => kids(e, name).FirstOrDefault();

        /// <summary>The lines of text under the element, one per paragraph, verse or subtitle.</summary>
        internal static IEnumerable<string> Lines(XElement e) =>
            e.Descendants().Where(x => textNames.Contains(x.Name.LocalName)).Select(x => x.Value.Trim());

        internal static IEnumerable<XElement> Bodies(XDocument doc) => kids(doc.Root, "body");

        internal static void read(PreviewBase p, XDocument doc)
        {
            var anno = kid(kid(kid(doc.Root, "description"), "title-info"), "annotation");
            if (anno != null)
            {
                var html = anno.Attribute("html");
                p.IsAnnoHtml = html != null;
                p.Anno = html?.Value ?? string.Join("\n", Lines(anno));
            }
            var bodies = Bodies(doc).ToList();
            // The editor keeps the table of contents as text in a body marked anno="true".
            var annoBody = bodies.FirstOrDefault(b => (string)b.Attribute("anno") == "true");
            if (annoBody != null)
                p.ContentList = Fb2BookInfo.readAnnoContent(annoBody.Value) as List<ContentItem> ?? new List<ContentItem>();
            else if (bodies.Count > 0)
                p.ContentList = sections(bodies[0]);
            var shown = new HashSet<string>(bodies.SelectMany(b => b.Descendants()).Where(x => x.Name.LocalName == "image")
                .Select(x => x.Attributes().FirstOrDefault(a => a.Name.LocalName == "href")?.Value?.TrimStart('#')).Where(h => h != null));
            foreach (var bin in kids(doc.Root, "binary"))
            {
                string type = (string)bin.Attribute("content-type") ?? "";
                if (!type.StartsWith("image/"))
                    continue;
                ImageInfo info;
                try
                {
                    info = new ImageInfo(Convert.FromBase64String(bin.Value)) { Text = (string)bin.Attribute("id"), Extension = "." + type.Substring(6) };
                }
                catch (FormatException)
                {
                    continue;
                }
                p.Pictures.Add(info);
                if (!shown.Contains(info.Text))
                    p.Images.Add(info);
            }
        }

        /// <summary>The titled sections; those of an untitled section count as its parent's.</summary>
        static List<ContentItem> sections(XElement e)
        {
            var list = new List<ContentItem>();
            foreach (var s in kids(e, "section"))
            {
                var title = kid(s, "title");
                if (title == null)
                    list.AddRange(sections(s));
                else
                    list.Add(new ContentItem { Title = string.Join(" ", Lines(title)), Items = sections(s) });
            }
            return list;
        }
    }

    public static class Fb2BookInfo
    {
        /// <summary>
        /// Reads a table of contents written as lines, each level indented by one space more
        /// than its parent, into a List of ContentItem. Null when a line is indented deeper than
        /// one level below the line before it.
        /// </summary>
        public static object readAnnoContent(string text)
        {
            var root = new ContentItem();
            var path = new List<ContentItem> { root };
            foreach (var line in (text ?? "").Split('\r', '\n'))
            {
                if (line.Trim() == "")
                    continue;
                int deep = line.Length - line.TrimStart(' ').Length;
                if (deep >= path.Count)
                    return null;
                var item = new ContentItem { Title = line.Trim() };
                path[deep].Items.Add(item);
                path.RemoveRange(deep + 1, path.Count - deep - 1);
                path.Add(item);
            }
            return root.Items;
        }
    }
}
