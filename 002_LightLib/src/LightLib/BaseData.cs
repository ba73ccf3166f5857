/*
 * Binds one XML element, the section, inside an XmlDocument kept on disk at DocPath, and exposes
 * its named child elements as string properties. Reads go through Get or GetString, and writes go
 * through Set or SetData. Each write raises PropertyChanged and then saves the whole document.
 * RemoveSelf and Reorder change this entry's place among its siblings. The remaining properties
 * are in-memory state, and selection is delegated to a LinkCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using LightLib.Utils;

namespace LightLib
{
    public class BaseData : INotifyPropertyChanged
    {
        protected XmlDocument Doc;
        private string _docPath;
        /// <summary>
        /// Every save writes the whole document to this path, so it must be set before any write
        /// happens.
        /// </summary>
        protected string DocPath { get { return _docPath; } set { _docPath = value; } }

        protected XmlElement _section;
        public virtual XmlElement section
        {
            get
            {
                // When no section has been assigned, the first children/d node of the document is
                // used. A non-null result is cached in _section, while a null Doc leaves the
                // section null on every read.
                return _section ?? (_section = Doc?.SelectSingleNode("children/d").AsXmlElement());
            }
            set { SetProperty(ref _section, value, nameof(section)); }
        }

        private string _info;
        public string LibraryInfo { get { return _info; } set { _info = value; } }
        private actType _act;
        public actType Status { get { return _act; } set { _act = value; } }
        private bool _isMod;
        public bool IsModified
        { get { return _isMod; } set { _isMod = value; } }
        private dataType _dataType;
        public dataType Mode { get { return _dataType; } set { _dataType = value; } }

        private dataType _command;
        public virtual dataType propCommand
        { get { return _command; } set { _command = value; } }

        private LinkCommand _linkCommand;
        public LinkCommand command {
            get { return _linkCommand; }
            // The setter writes ExeYes on the assigned command, so the value must not be null.
            set { _linkCommand = value; value.ExeYes = dataType.LibraryMode; }
        }

        public virtual bool IsSelected
        {
            // Without a command, this reads as false and assignments are ignored.
            get { return command != null && command.IsChecked; }
            set
            {
                if (command != null)
                    command.IsChecked = value;
            }
        }

        private List<string> _inpxlist;
        public virtual List<string> inpxList
        {
            get { return _inpxlist; }
            set { _inpxlist = value; }
        }

        private List<string> _catlist;
        public virtual List<string> catalogList
        {
            get { return _catlist; }
            set { _catlist = value; }
        }

        public virtual List<string> catalogs
        {
            get { return null; }
        }

        private string _caption;
        public virtual string Caption
        { get { return _caption; } set { _caption = value; } }

        private string _catalog;
        public virtual string Catalog
        { get { return _catalog; } set { _catalog = value; } }

        public virtual string ID
        {
            get { return Get("", "ID"); }
            set { Set(value, "ID"); }
        }

        private bool _isSyncInpx;
        public virtual bool IsSyncInpx
        { get { return _isSyncInpx; } set { _isSyncInpx = value; } }

        private BaseData _parent;
        public virtual BaseData parentSourceData
        { get { return _parent; } set { _parent = value; } }

        private string _typeName;
        public virtual string TypeName
        { get { return _typeName; } set { _typeName = value; } }

        private bool _IsSilentInit;
        public bool IsSilentInit
        { get { return _IsSilentInit; } set { _IsSilentInit = value; } }

        private bool _IsBind;
        public bool IsBind
        { get { return _IsBind; } set { _IsBind = value; } }

        private bool _IsStatic;
        public bool IsStatic
        { get { return _IsStatic; } set { _IsStatic = value; } }

        public bool IsOrdinal => !IsBind & !IsStatic;

        public virtual int ChildsCount
        { get { return 0; } }

        protected void SetID()
        { if (ID == "") ID = DateTime.Now.Ticks.ToString(); }
        /// <summary>
        /// Doc is null here, so section and ID read as null and no ID is created.
        /// </summary>
        public BaseData() { SetID(); }
        public BaseData(XmlDocument doc, XmlElement source, string path)
        {
            // Doc and DocPath are assigned before SetID runs, because SetID can create an element
            // and save to DocPath. When source is null, the section falls back to the document
            // lookup.
            Doc = doc; if (source != null) section = source; DocPath = path;
            SetID();
        }

        public string Get(string def, string propName)
        {
            // Returns null when there is no section, def when the child is missing, and the
            // child's text otherwise.
            if (section == null) return null;
            XmlElement node = section.SelectSingleNode(propName) as XmlElement;
            if (node == null) return def;
            return node.InnerText;
        }

        public void Set(string value, string propName)
        {
            if (section == null) return;
            XmlElement xmlNode = section.SelectSingleNode(propName) as XmlElement;
            // An empty string deletes the child element instead of storing empty text.
            if (value == "")
            {
                if (xmlNode != null) section.RemoveChild(xmlNode);
            }
            else
            {
                if (xmlNode == null)
                { xmlNode = Doc.CreateElement(propName); section.AppendChild(xmlNode); }
                xmlNode.SetValue(value);
            }
            // Notification and saving happen even when the stored value did not change.
            SetProperty(propName);
            Save();
        }

        public string GetString(string name, string def = "")
        {
            if (section == null) return null;
            XmlElement xmlElement = section.SelectSingleNode(name) as XmlElement;
            if (xmlElement == null) return def;
            return xmlElement.InnerText;
        }

        /// <summary>
        /// Unlike Set, an empty value is written as an empty element and never removes it.
        /// </summary>
        public void SetData(string name, string value)
        {
            if (section == null) return;
            XmlElement xmlNode = section.SelectSingleNode(name) as XmlElement;
            if (xmlNode == null)
            { xmlNode = Doc?.CreateElement(name); section.AppendChild(xmlNode); }
            xmlNode.SetValue(value);
            SetProperty(name);
            Save();
        }

        public void RemoveSelf()
        {
            XmlElement parent = Doc?.SelectSingleNode(docDefaults.children) as XmlElement;
            if (parent != null)
            {
                // Any failure to detach, such as the section not being a direct child of this
                // node, is swallowed. The command is closed either way, so it must be set.
                try { parent.RemoveChild(section); Save(); } catch { }
            }
            command.Close();
        }

        public void Reorder(int curpos, int newpos)
        {
            XmlElement parent = Doc?.SelectSingleNode(docDefaults.children) as XmlElement;
            if (parent == null) return;
            // Both indexes must fall within this list. Nodes are fetched before anything is
            // removed, so they keep their original positions. For example, moving from 3 to 1
            // removes item 3 and inserts it before the old item 1, leaving it at index 1. Moving
            // from 1 to 3 inserts it after the old item 3, leaving it at index 3.
            XmlNodeList childs = Doc.SelectSingleNode(docDefaults.children).SelectNodes(docDefaults.d);
            XmlNode current = childs.Item(curpos);
            XmlNode target = childs.Item(newpos);
            parent.RemoveChild(current);
            if (curpos > newpos) parent.InsertBefore(current, target);
            else parent.InsertAfter(current, target);
            // Unlike Save, an error while writing here is not caught.
            Doc.Save(DocPath);
        }

        public virtual void CopyFrom(BaseData source) { }

        public virtual BaseData GetCopy() { return null; }

        public virtual void Save()
        {
            // Write errors are ignored, and nothing happens when Doc is null.
            try { Doc?.Save(DocPath); } catch { }
        }

        /// <summary>
        /// The empty initial handler keeps the event non-null, so the null checks below pass.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public bool SetProperty<T>(ref T field, T value, string propName)
        {
            // Returns true only when the value changed and the event was raised. Equal values
            // leave the field untouched and return false.
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
                else return false; return true;
            }
            return false;
        }
        public void SetProperty(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public Func<bool> TryCompleted;

    }
}
