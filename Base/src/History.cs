using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace Base
{
    public partial class RecordBase
    {
        /// <summary>The book's path: a disk path, or a zip's path followed by the entry's.</summary>
        public string fullName { get; set; }
        /// <summary>The book's index line.</summary>
        public string bookLine { get; set; }
        /// <summary>The path of the book, as the editor names its files.</summary>
        public string Source => fullName;
        /// <summary>The book's description: its index line.</summary>
        public string Opisaie => bookLine;

        public string getDesc(desc id) => DescToString(bookLine, id);
    }

    /// <summary>
    /// A book of the reading history: an element "item" of the history file holding the book's
    /// index line, with the attributes path, id (the order of reading) and ticks (the last time it
    /// was opened).
    /// </summary>
    public partial class HistoryItem : INotifyPropertyChanged
    {
        internal readonly XmlElement node;
        RecordBase rec;
        bool? exists;
        bool selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public HistoryItem(XmlElement node)
        {
            this.node = node;
        }

        void changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        long number(string name) => long.TryParse(node.GetAttribute(name), out long n) ? n : 0;

        public string filePath
        {
            get => node.GetAttribute("path");
            set => node.SetAttribute("path", value ?? "");
        }

        public string bookLine
        {
            get => node.InnerText;
            set => node.InnerText = value ?? "";
        }

        public long ticks
        {
            get => number("ticks");
            set => node.SetAttribute("ticks", value.ToString());
        }

        public long ID
        {
            get => number("id");
            set => node.SetAttribute("id", value.ToString());
        }

        /// <summary>The record of the book; setting it takes its path and line.</summary>
        public RecordBase record
        {
            get => rec ?? (rec = new RecordBase { fullName = filePath, bookLine = bookLine });
            set
            {
                rec = value;
                if (value?.fullName != null)
                    filePath = value.fullName;
                if (value?.bookLine != null)
                    bookLine = value.bookLine;
            }
        }

        public RecordBase Record => record;

        public string Header => RecordBase.DescToString(bookLine, desc.title);
        public string Authors => RecordBase.Display(RecordBase.DescToString(bookLine, desc.author), desc.author) as string;
        public string Seria => RecordBase.DescToString(bookLine, desc.seria);
        public string SeriaNum => RecordBase.DescToString(bookLine, desc.seriaNum);
        public string Publisher => RecordBase.Display(RecordBase.DescToString(bookLine, desc.publisher), desc.publisher) as string;
        public string Date => RecordBase.DescToString(bookLine, desc.date);
        public string Size => RecordBase.DescToString(bookLine, desc.size);
        public string Rating => RecordBase.Display(RecordBase.DescToString(bookLine, desc.rate), desc.rate) as string;
        /// <summary>When the book was last opened (ticks).</summary>
        public DateTime LastRead => new DateTime(ticks);

        /// <summary>The book's type without a point: the ext field, or else the path's extension.</summary>
        public string Ext
        {
            get
            {
                string ext = sys.TrimPoint(RecordBase.DescToString(bookLine, desc.ext));
                return ext != "" ? ext : sys.TrimPoint(sys.GetExtension(filePath));
            }
        }

        /// <summary>The book is still found; checked on first use or by History.Verify.</summary>
        public bool Exists
        {
            get => exists ?? check();
        }

        public bool IsExists => Exists;

        internal bool check()
        {
            bool found = new FileRec(filePath).ExistsOnDisk;
            if (exists != found)
            {
                exists = found;
                changed(nameof(Exists));
                changed(nameof(IsExists));
            }
            return found;
        }

        public bool IsSelected
        {
            get => selected;
            set
            {
                selected = value;
                changed(nameof(IsSelected));
            }
        }

        /// <summary>The book is open in an outside program.</summary>
        public bool readerExternal { get; set; }

        /// <summary>The reading position kept with the book.</summary>
        public int position => (int)number("pos");

        /// <summary>The book is opened at that position now: the time is kept and the row shown anew.</summary>
        public void refresh(int pos)
        {
            node.SetAttribute("pos", pos.ToString());
            ticks = DateTime.Now.Ticks;
            changed("");
        }
    }

    /// <summary>
    /// The reading history kept in an XML file. The items are the elements "item" of the root when
    /// it is named "history", else of its child "history", so a file that holds other settings keeps
    /// them. The order of Items is the order of the file.
    /// </summary>
    public class History
    {
        readonly string file;
        XmlDocument doc;
        XmlElement list;
        Task ready = Task.CompletedTask;

        public ObservableCollection<HistoryItem> Items { get; set; }
        public ObservableCollection<HistoryItem> Source => Items;
        public string LastError { get; private set; }
        /// <summary>The file could be read: the history is in use.</summary>
        public bool UsedData { get; private set; }
        public bool IsClosing { get; set; }
        public bool CloseProgramm { get; set; }
        /// <summary>Lets the window draw during long removals.</summary>
        public Action DoEvents { get; set; }
        /// <summary>Called after each save.</summary>
        public Action OnChanged { get; set; }

        public History(string file)
        {
            this.file = file;
            loadItems();
        }

        /// <summary>Reads the file again; a file that can't be read gives an empty history.</summary>
        public void loadItems()
        {
            doc = new XmlDocument();
            try
            {
                if (File.Exists(file))
                    doc.Load(file);
                UsedData = true;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                doc = new XmlDocument();
            }
            var root = doc.DocumentElement ?? (XmlElement)doc.AppendChild(doc.CreateElement("history"));
            list = root.Name == "history" ? root : root["history"] ?? (XmlElement)root.AppendChild(doc.CreateElement("history"));
            Items = new ObservableCollection<HistoryItem>(list.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "item").Select(e => new HistoryItem(e)));
        }

        /// <summary>
        /// Checks in the background whether each book is still found (see WhenReady); the check
        /// stops when the program closes.
        /// </summary>
        public void Verify()
        {
            if (IsClosing || CloseProgramm)
                return;
            var items = Items.ToList();
            ready = Task.Run(() =>
            {
                foreach (var item in items)
                {
                    if (IsClosing || CloseProgramm)
                        return;
                    item.check();
                }
            });
        }

        public Task WhenReady() => ready;

        HistoryItem find(string path) => string.IsNullOrEmpty(path) ? null : Items.FirstOrDefault(i => string.Equals(i.filePath, path, StringComparison.OrdinalIgnoreCase));

        /// <summary>Adds a book at the end, without saving.</summary>
        internal HistoryItem add(string path, string line)
        {
            var item = new HistoryItem(doc.CreateElement("item")) { filePath = path, bookLine = line };
            list.AppendChild(item.node);
            Items.Add(item);
            return item;
        }

        /// <summary>The item is read now: it gets the time and the next number, and the file is saved.</summary>
        HistoryItem opened(HistoryItem item)
        {
            item.ticks = DateTime.Now.Ticks;
            item.ID = Items.Max(i => i.ID) + 1;
            Save();
            return item;
        }

        /// <summary>
        /// The item of the book; a book not listed yet is added when isNew is true. isNew also
        /// marks the book as read now. Null when not found; LastError tells why a file could not
        /// be added.
        /// </summary>
        public HistoryItem GetItem(string path, bool isNew)
        {
            LastError = null;
            var item = find(path);
            if (!isNew || path == null)
                return item;
            if (item == null)
            {
                var rec = new FileRec(path);
                if (!rec.ExistsOnDisk)
                {
                    LastError = rec.ErrorMsg;
                    return null;
                }
                item = add(path, BaseLoader.BookLine(rec));
            }
            return opened(item);
        }

        public HistoryItem GetItem(RecordBase rec, bool isNew)
        {
            var item = find(rec?.fullName);
            if (!isNew || rec == null)
                return item;
            return opened(item ?? add(rec.fullName, rec.bookLine));
        }

        /// <summary>The book opened from outside (the command line): found or added.</summary>
        public HistoryItem getItem(string path) => GetItem(path, true);

        public void RemoveRange(IEnumerable items, bool save)
        {
            foreach (var item in items.OfType<HistoryItem>().ToList())
            {
                Items.Remove(item);
                item.node.ParentNode?.RemoveChild(item.node);
                DoEvents?.Invoke();
            }
            if (save)
                Save();
        }

        public void removeItems(IEnumerable items, bool save) => RemoveRange(items, save);

        public void Remove(HistoryItem item, bool save) => RemoveRange(new[] { item }, save);

        public void remove(HistoryItem item, bool save) => Remove(item, save);

        /// <summary>Keeps the items in the order of the list (the order shown) and saves.</summary>
        public void SortSave(List<HistoryItem> order)
        {
            for (int i = 0; i < order.Count; i++)
                Items.Move(Items.IndexOf(order[i]), i);
            Save();
        }

        /// <summary>Writes the items in the order of Items.</summary>
        public void Save()
        {
            foreach (var item in Items)
                list.AppendChild(item.node);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                doc.Save(file);
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
            OnChanged?.Invoke();
        }

        public void Close()
        {
            IsClosing = true;
            Save();
        }
    }
}
