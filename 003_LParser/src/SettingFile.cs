/*
 * Any change to the loaded document, through Set or section, raises Changed, which hands write to
 * config.context.Send so the whole file is rewritten at savePath.
 */
namespace LParser
{
    using System;
using System.Windows;
using System.Xml.Linq;

    internal partial class SettingFile: SectionSetting
    {
        XDocument xml;
        string savePath;

        /// <summary>
        /// Loads the settings file, or starts an empty one, and saves it on every change.
        /// </summary>
        internal SettingFile(string file) : base(null)
        {
            XDocument doc;
            // Any load failure, such as a missing file or malformed XML, starts a fresh document
            // with a Settings root.
            try { doc = XDocument.Load(file); } catch (Exception) { doc = new XDocument(new XElement("Settings")); }
            xml = doc;
            savePath = file;
            root = doc.Root;
            doc.Changed += onChanged;
        }

        internal void save()
        {
            try { config.context.Send(write, null); }catch(Exception){ }
        }
        void onChanged(object c, XObjectChangeEventArgs e)
        {
            this.save();
        }

        void write(object c)
        {
            xml.Save(savePath);
        }
    }
}
