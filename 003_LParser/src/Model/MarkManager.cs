/*
 * Holds the mark-rating settings kept in MarkRatingConfig.xml and builds save names from them.
 * MarkManager loads one SettingFile and hands its MarkFolder and MarkSequence sections to the two
 * mark types. Each mark type reads and writes its values through a SectionSetting built over its
 * XElement. MarkFolder's State chooses between book-id naming and two date-range namings, and
 * saveName combines that choice with a TimeFilter. MarkSequence records whether all series or only
 * the first is written. The State setters pass the names of the properties that depend on them to
 * SetProperty from BaseNotify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace LParser.Model
{
    /// <summary>
    /// Pairs a folder name with its FInpItem list; the constructor keeps the given list reference
    /// rather than copying it.
    /// </summary>
    class InpFile
    {
        internal string foldername;
        internal List<FInpItem> items;
        internal InpFile(string dir, List<FInpItem> list) { this.foldername = dir; this.items = list; }
    }

    class MarkManager
    {
        string Dir;
        SettingFile setting;
        MarkFolder _folder;
        public MarkFolder folder
        {
            get
            {
                return this._folder;
            }

            set
            {
                this._folder = value;
            }
        }
        MarkSequence _sequence;
        public MarkSequence sequence
        {
            get
            {
                return this._sequence;
            }

            set
            {
                this._sequence = value;
            }
        }

        /// <summary>
        /// dir is joined to the file name by plain concatenation, so it must already end in a path
        /// separator; both sections come from the same SettingFile instance.
        /// </summary>
        internal MarkManager(string dir)
        {
            this.Dir = dir;
            this.setting = new SettingFile(dir + "MarkRatingConfig.xml");
            this.folder = new MarkFolder(this.setting.section("MarkFolder"));
            this.sequence = new MarkSequence(this.setting.section("MarkSequence"));
        }

        /// <summary>
        /// Returns the empty string when a date mode is chosen but either filter bound is null, or
        /// when State holds none of the three modes. Book-id mode ignores the filter and, unlike
        /// Path, leaves out suffix.
        /// </summary>
        internal string saveName(TimeFilter time)
        {
            string s = "";
            if (this.folder.State == MarkFolderState.bookid)
            {
                s = string.Concat(new string[] { s, this.folder.prefix, this.folder.id1, this.folder.separator, this.folder.id2 });
            }
            else
            {
                // Both bounds are required because the name spans From to To, and .Value is read
                // on each.
                if (time.From != null && time.To != null)
                {
                    if (this.folder.State == MarkFolderState.time)
                    {
                        // Periods inside each rendered date become underscores, which leaves the
                        // period between the two dates as the only one. For dates rendered as
                        // 2020.01.15 and 2020.03.01, the name is 2020_01_15.2020_03_01.
                        string s1 = sys.IntToDate(time.From.Value).Replace(".", "_");
                        string s2 = sys.IntToDate(time.To.Value).Replace(".", "_");
                        s = s + s1 + "." + s2;
                    }
                    else
                    {
                        if (this.folder.State == MarkFolderState.shorttime)
                        {
                            // Only the first seven characters of each rendered date are kept
                            // before the periods are replaced, so 2020.01.15 to 2020.03.01 gives
                            // 2020_01.2020_03. A rendered date shorter than seven characters makes
                            // Substring throw.
                            string s3 = sys.IntToDate(time.From.Value).Substring(0, 7).Replace(".", "_");
                            string s4 = sys.IntToDate(time.To.Value).Substring(0, 7).Replace(".", "_");
                            s = s + s3 + "." + s4;
                        }
                    }
                }
            }

            return s;
        }
    }

    partial class MarkBase : BaseNotify
    {
        public virtual string Header
        {
            get
            {
                return "Header";
            }
        }
        /// <summary>
        /// The section element is wrapped once here, and every derived mark type reads and writes
        /// its values through this setting.
        /// </summary>
        protected MarkBase(XElement sect) { setting = new SectionSetting(sect); }
        SectionSetting _setting;
        protected SectionSetting setting
        {
            get
            {
                return this._setting;
            }

            set
            {
                this._setting = value;
            }
        }
    }

    class MarkFolder : MarkBase
    {
        public override string Header
        {
            get
            {
                return "Header";
            }
        }

        internal MarkFolder(XElement sect) : base(sect) { }
        /// <summary>
        /// The mode is stored as an integer and cast back to the enum. A stored number outside the
        /// enum's members makes BookId, Time and ShortTime all false, and saveName then returns the
        /// empty string.
        /// </summary>
        public MarkFolderState State
        {
            get
            {
                return (MarkFolderState)this.setting.getInt("State", null);
            }

            set
            {
                this.setting.Set("State", (int)value);
                // Path, FolderName and Header are listed because they are read through State, so
                // they are passed to SetProperty together with the change.
                this.SetProperty(new string[] { "FolderName", "Header", "Path" });
            }
        }
        /// <summary>
        /// The folder field this mode gives a book, as FCommonItem.makeInpDict builds it; a date
        /// mode starts with the book's date, shown here as its pattern. FolderName is its last part.
        /// </summary>
        public string Path => State == MarkFolderState.time ? "yyyy-MM-dd" + suffixTime
            : State == MarkFolderState.shorttime ? "yyyy-MM" + suffixShortTime : prefix + id1 + separator + id2 + suffix;
        public string FolderName => sys.GetFileName(Path);
        public bool BookId
        {
            get
            {
                return (this.State == MarkFolderState.bookid);
            }

            // Only true switches the mode; assigning false leaves State unchanged, and the same
            // holds for Time and ShortTime. An option is therefore turned off only by setting
            // another one true.
            set
            {
                if ((value))
                {
                    this.State = MarkFolderState.bookid;
                }
            }
        }
        public bool Time
        {
            get
            {
                return (this.State == MarkFolderState.time);
            }

            set
            {
                if ((value))
                {
                    this.State = MarkFolderState.time;
                }
            }
        }
        public bool ShortTime
        {
            get
            {
                return (this.State == MarkFolderState.shorttime);
            }

            set
            {
                if ((value))
                {
                    this.State = MarkFolderState.shorttime;
                }
            }
        }
        /// <summary>
        /// In time mode, Path appends this text after the date pattern; suffixShortTime plays the
        /// same part in short-time mode.
        /// </summary>
        public string suffixTime
        {
            get
            {
                return this.setting.getStr("suffixTime");
            }

            set
            {
                this.setting.Set("suffixTime", value);
            }
        }
        public string suffixShortTime
        {
            get
            {
                return this.setting.getStr("suffixShortTime");
            }

            set
            {
                this.setting.Set("suffixShortTime", value);
            }
        }
        public string prefix
        {
            get
            {
                return this.setting.getStr("prefix");
            }

            set
            {
                this.setting.Set("prefix", value);
            }
        }
        /// <summary>
        /// In book-id naming, id1 and id2 are joined by separator after prefix, both in saveName
        /// and in Path.
        /// </summary>
        public string id1
        {
            get
            {
                return this.setting.getStr("id1");
            }

            set
            {
                this.setting.Set("id1", value);
                this.SetProperty("id1");
            }
        }
        public string id2
        {
            get
            {
                return this.setting.getStr("id2");
            }

            set
            {
                this.setting.Set("id2", value);
                this.SetProperty("id2");
            }
        }
        public string separator
        {
            get
            {
                return this.setting.getStr("separator");
            }

            set
            {
                this.setting.Set("separator", value);
            }
        }
        public string suffix
        {
            get
            {
                return this.setting.getStr("suffix");
            }

            set
            {
                this.setting.Set("suffix", value);
            }
        }
    }

    class MarkSequence : MarkBase
    {
        public override string Header
        {
            get
            {
                return "Header";
            }
        }
        public MarkSequence(XElement sect) : base(sect) { }
        /// <summary>
        /// State is private, so outside code chooses the mode through AloneMark, All or First. Its
        /// setter passes AloneMark and allOrFirst to SetProperty.
        /// </summary>
        SeqPriorityState State
        {
            get
            {
                return (SeqPriorityState)this.setting.getInt("State", null);
            }

            set
            {
                this.setting.Set("State", (int)value);
                this.SetProperty("AloneMark");
                this.SetProperty("allOrFirst");
            }
        }
        /// <summary>Only the first series is written (the same choice as First), and the mode's name.</summary>
        public bool AloneMark { get { return First; } set { State = value ? SeqPriorityState.first : SeqPriorityState.all; } }
        public string allOrFirst => State.ToString();
        public bool All
        {
            get
            {
                return (this.State == SeqPriorityState.all);
            }

            // As in MarkFolder, assigning false is ignored here and in First. AloneMark is the
            // property that can move the mode in either direction.
            set
            {
                if ((value))
                {
                    this.State = SeqPriorityState.all;
                }
            }
        }
        public bool First
        {
            get
            {
                return (this.State == SeqPriorityState.first);
            }

            set
            {
                if ((value))
                {
                    this.State = SeqPriorityState.first;
                }
            }
        }
    }
}
