/*
 * Watches the tab's dump file and holds the bindable state that the download and parse code report
 * through; each setter stores its value and raises a change notification with SetProperty. Every
 * watcher event simply runs checkStatus again, so HasSql and HasPart follow the file as it is
 * created, changed, renamed or deleted. The plain fields at the end are shared by startUpdate, its
 * completion handler and cancelUpdate.
 */
using System.IO;
using System.Net;
using LParser.Model;

namespace LParser.Model
{
    partial class TabBase
    {
        /// <summary>
        /// Reads the state of the tab's dump in Dir and follows it as it appears, changes or goes;
        /// the Url setter keeps the watched name.
        /// </summary>
        internal void watch()
        {
            // The filter is the dump's file name in Dir only; subdirectories are not watched by
            // default, so the cache folder raises no events. Dir must exist or the watcher
            // constructor throws.
            sqlmonitor = new FileSystemWatcher(Dir, Path.GetFileName(Url));
            sqlmonitor.Deleted += sqlmonitor_Deleted;
            sqlmonitor.Created += sqlmonitor_Created;
            sqlmonitor.Renamed += sqlmonitor_Renamed;
            sqlmonitor.Changed += sqlmonitor_Changed;
            sqlmonitor.EnableRaisingEvents = true;
            // The watcher reports only later changes, so the current state is read once here.
            checkStatus();
        }

        // 文件监视
        void sqlmonitor_Deleted(object sender, FileSystemEventArgs e)
        {
            // Watcher events arrive on thread-pool threads, so checkStatus and the notifications
            // it raises run there.
            checkStatus();
        }

        // 文件监视
        void sqlmonitor_Created(object sender, FileSystemEventArgs e)
        {
            checkStatus();
        }

        // 文件监视
        void sqlmonitor_Renamed(object sender, RenamedEventArgs e)
        {
            checkStatus();
        }

        // 文件监视
        void sqlmonitor_Changed(object sender, FileSystemEventArgs e)
        {
            checkStatus();
        }

        // 文件重命名
        void moveDownloadedFile(object state)
        {
            // Runs on the download's completion. It replaces sqlName and throws if gzName is missing.
            File.Move(gzName, sqlName, true);
        }

        public string Error {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                // HasError is derived from Error, so both are notified together.
                SetProperty("Error");
                SetProperty("HasError");
            }
        }
        string _error;
        public bool HasError
        {
            get
            {
                return Error != null;
            }
        }
        public bool HasSql
        {
            get
            {
                return hassql;
            }
            set
            {
                hassql = value;
                SetProperty("HasSql");
            }
        }
        bool hassql;
        public bool IsUpdating
        {
            get
            {
                return isupdating;
            }
            set
            {
                isupdating = value;
                SetProperty("IsUpdating");
            }
        }
        bool isupdating;
        public bool HasPart
        {
            get
            {
                return haspart;
            }
            set
            {
                haspart = value;
                SetProperty(nameof(HasPart));
            }
        }
        bool haspart;

        public bool IsOld
        {
            get
            {
                return isold;
            }
            set
            {
                isold = value;
                SetProperty(nameof(IsOld));
            }
        }
        bool isold;

        public bool IsParsing
        {
            get
            {
                return isparsing;
            }
            set
            {
                isparsing = value;
                SetProperty(nameof(IsParsing));
            }
        }
        bool isparsing;

        public int updateProgress
        {
            get
            {
                return updateprogress;
            }
            set
            {
                updateprogress = value;
                SetProperty(nameof(updateProgress));
            }
        }
        int updateprogress;

        public string updateMessage
        {
            get
            {
                return updatemessage;
            }
            set
            {
                updatemessage = value;
                SetProperty(nameof(updateMessage));
            }
        }
        string updatemessage;

        /// <summary>Set by tables whose rows carry authors.</summary>
        internal bool HasAuthor { get; set; }

        public bool HasUpdated
        {
            get
            {
                return hasupdated;
            }
            set
            {
                hasupdated = value;
                SetProperty(nameof(HasUpdated));
            }
        }
        bool hasupdated;

        public double parseTime
        {
            get
            {
                return parsetime;
            }
            set
            {
                parsetime = value;
                SetProperty(nameof(parseTime));
            }
        }
        double parsetime;

        /// <summary>
        /// Kept in a field so that cancelUpdate can close it during the probe.
        /// </summary>
        HttpWebResponse webResponse;

        HttpWebRequest webRequest;

        WebClient web;

        /// <summary>
        /// Carries the server date from the probe in startUpdate to the completion handler, which
        /// stores it only after a successful move.
        /// </summary>
        string lastmod;

        /// <summary>
        /// Set by the completion handler and read by the polling loop in startUpdate.
        /// </summary>
        bool IsLoadError;
    }
}
