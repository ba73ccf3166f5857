using System;
using System.Globalization;
using System.Xml;
using Base.ConfigFileNamespace;

namespace Base.ConfigFileNamespace
{
    /// <summary>Elements of an XML settings file found by a path "a\b\c" under its root.</summary>
    public static class XmlPath
    {
        public static XmlElement Find(XmlElement root, string path, bool create)
        {
            var e = root;
            foreach (var name in path.Split('\\'))
            {
                var next = e[name];
                if (next == null && create)
                    next = (XmlElement)e.AppendChild(e.OwnerDocument.CreateElement(name));
                if (next == null)
                    return null;
                e = next;
            }
            return e;
        }
    }
}

namespace Base
{
    /// <summary>
    /// A settings file of the readers (an XML file, such as readers.ini holding &lt;readers/&gt;).
    /// Each call reads the file, and a write saves it at once.
    /// </summary>
    public class ConfigFile
    {
        readonly string file;

        public ConfigFile(string file) { this.file = file; }

        XmlDocument load()
        {
            var doc = new XmlDocument();
            try { doc.Load(file); }
            catch (Exception) { doc.LoadXml("<config/>"); }
            return doc;
        }

        public string GetString(string path) => XmlPath.Find(load().DocumentElement, path, false)?.InnerText;

        public double GetDouble(string path, double value) =>
            double.TryParse(GetString(path), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : value;

        public void SetData(string path, object value)
        {
            var doc = load();
            XmlPath.Find(doc.DocumentElement, path, true).InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
            try { doc.Save(file); }
            catch (Exception) { }
        }
    }
}
