using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Base
{
    /// <summary>
    /// A favourite: an XML file with the root "inpx" whose attributes hold its name, id, type and
    /// flags, and whose elements "book" hold the index lines of its books.
    /// </summary>
    public class InpXml
    {
        const string rootName = "inpx";
        XmlDocument doc = new XmlDocument();
        readonly XmlElement root;

        public string FileName { get; }
        /// <summary>The file was read as a favourite, or a new one was made.</summary>
        public bool Available => root != null;

        /// <summary>Reads the file; with create, a file that is missing or no favourite gives an empty one.</summary>
        public InpXml(string path, bool create)
        {
            FileName = path;
            try
            {
                if (File.Exists(path))
                    doc.Load(path);
            }
            catch
            {
                doc = new XmlDocument();
            }
            root = doc.DocumentElement?.Name == rootName ? doc.DocumentElement : null;
            if (root == null && create)
            {
                doc = new XmlDocument();
                root = (XmlElement)doc.AppendChild(doc.CreateElement(rootName));
            }
        }

        string get(string name) => root != null && root.HasAttribute(name) ? root.GetAttribute(name) : null;
        void set(string name, string value) => root?.SetAttribute(name, value ?? "");

        public string name { get => get("name"); set => set("name", value); }
        public string ID { get => get("id"); set => set("id", value); }
        public string id { get => ID; set => ID = value; }
        public string Type { get => get("type"); set => set("type", value); }
        /// <summary>The favourite is kept in step with the library's index.</summary>
        public bool insert { get => get("insert") == "true"; set => set("insert", value ? "true" : "false"); }
        public bool IsEnabled { get => get("enabled") == "true"; set => set("enabled", value ? "true" : "false"); }
        /// <summary>The favourite holds the books of a folder.</summary>
        public bool IsFolder { get => get("folder") == "true"; set => set("folder", value ? "true" : "false"); }

        IEnumerable<XmlElement> nodes => root?.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "book") ?? Enumerable.Empty<XmlElement>();

        public int books => nodes.Count();
        /// <summary>The index lines of the books.</summary>
        public List<string> lines => nodes.Select(e => e.InnerText).ToList();

        /// <summary>The key of a book's line: its folder and file name.</summary>
        public static string fullKey(string line) => sys.CombinePath(RecordBase.DescToString(line, desc.Folder), RecordBase.getKey(line));

        /// <summary>
        /// Adds the lines at index (at the end when it is negative or past the end); a book whose
        /// key is listed already is not added again. With clear the old books go first.
        /// </summary>
        public void Addfile(List<string> list, bool clear, int index)
        {
            if (root == null)
                return;
            if (clear)
                Clear();
            var keys = new HashSet<string>(lines.Select(fullKey), StringComparer.OrdinalIgnoreCase);
            var before = index >= 0 ? nodes.ElementAtOrDefault(index) : null;
            foreach (var line in list.Where(l => keys.Add(fullKey(l))))
            {
                var e = doc.CreateElement("book");
                e.InnerText = line;
                root.InsertBefore(e, before);
            }
        }

        public void AppendEntry(List<string> list, bool clear, int index) => Addfile(list, clear, index);

        /// <summary>Books added one by one: the favourite no longer stands for a folder.</summary>
        public void AddFilter() => IsFolder = false;

        public void removeKeys(List<string> keys)
        {
            var set = new HashSet<string>(keys, StringComparer.OrdinalIgnoreCase);
            foreach (var e in nodes.Where(e => set.Contains(fullKey(e.InnerText))).ToList())
                root.RemoveChild(e);
        }

        public void Clear()
        {
            foreach (var e in nodes.ToList())
                root.RemoveChild(e);
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
            doc.Save(FileName);
        }

        public bool Delete()
        {
            try
            {
                File.Delete(FileName);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
