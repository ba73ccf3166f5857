/*
 * Keeps the program's settings in one XML file and works out where that file and its sibling data
 * files live. Initialize must run first: it resolves the program folder, tests whether that folder
 * can be written, and picks a config folder either beside the program or under the user's
 * application-data folder. It then builds every data path from that folder, seeds missing files
 * from the resource folder in one access mode, and loads the XML document. Key reads and writes
 * split a key into an element path, reload the file, walk or create the elements and save back;
 * both do nothing while IsEnabled is false. The remaining helpers turn library tabs, items and
 * selections into such keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Xml;

namespace SettingsStore
{
    /// <summary>
    /// All state is static and shared by every caller, and most path fields stay null until
    /// Initialize has run.
    /// </summary>
    internal static class AppSettings
    {
        private static double space;
        private static Action changedCallback;
        private static string sourcesConfigPath;
        private static string filtersConfigPath;
        private static string machineConfigPath;
        private static string favoritesIndexPath;
        private static int revision;
        private static string configFilePath;
        public static string BaseDirectory;
        public static string ResourceDirectory;
        public static string BaseDirectoryLocator;
        public static string BackupDirectory;
        public static string HistoryFile;
        public static string ReadersConfigFile;
        public static string ExtraConfigFile;
        private static string profilePath;
        private static string configDir;
        public static string PathSeparator;
        public static string FileExtension;
        private static string argsFile;
        public static bool IsEnabled;
        private static bool isInitialized;
        /// <summary>
        /// Only stored and returned here; nothing in this class reads it to decide whether to save.
        /// </summary>
        private static bool isUnsaved;
        private static string accessMode;
        /// <summary>
        /// The single in-memory XML document. It is created once in the static constructor and
        /// reloaded from configFile by Initialize and by each key lookup.
        /// </summary>
        private static XmlDocument document;
        /// <summary>
        /// Cached document root. It is replaced after every reload, so it always matches the last
        /// load of configFile.
        /// </summary>
        private static XmlElement rootElement;
        public static SynchronizationContext UiContext;
        private static ObservableCollection<object> converters;
        private static ObservableCollection<object> converterCache;
        public static double Space
        {
            get
            {
                return space;
            }
            set
            {
                space = value;
            }
        }
        public static Action GetChangedCallback()
        {
            return changedCallback;
        }
        public static void SetChangedCallback(Action
        callback)
        {
            changedCallback = callback;
        }
        public static string GetSourcesConfigPath()
        {
            return sourcesConfigPath;
        }
        public static void SetSourcesConfigPath(string
        path)
        {
            sourcesConfigPath = path;
        }
        public static string GetFiltersConfigPath()
        {
            return filtersConfigPath;
        }
        public static void SetFiltersConfigPath(string
        path)
        {
            filtersConfigPath = path;
        }
        public static string GetMachineConfigPath()
        {
            return machineConfigPath;
        }
        public static void SetMachineConfigPath(string
        path)
        {
            machineConfigPath = path;
        }
        public static string GetFavoritesIndexPath()
        {
            return favoritesIndexPath;
        }
        public static void SetFavoritesIndexPath(string
        path)
        {
            favoritesIndexPath = path;
        }
        /// <summary>
        /// Reads default to true when the key is missing, empty or not a boolean, and also while
        /// IsEnabled is false. For that reason .Value never meets a null. The setter stores the
        /// value's text form through SetValue.
        /// </summary>
        public static bool IsShowCopies
        {
            get
            {
                return ReadBool(StringDecoder.StringTable.Decode(658157362 ^ 658157106), true).Value;
            }
            set
            {
                SetValue(StringDecoder.StringTable.Decode(-1172038139 ^ -1172037883), value);
            }
        }
        public static int GetRevision()
        {
            return revision;
        }
        public static void SetRevision(int
        value)
        {
            revision = value;
        }
        public static string configFile
        {
            get
            {
                return configFilePath;
            }
            set
            {
                configFilePath = value;
            }
        }
        /// <summary>
        /// Needs ConfigDir from Initialize, because Path.Combine throws on a null first part.
        /// Returns null instead of throwing when the folder cannot be made.
        /// </summary>
        public static string GetTempFolder()
        {
            string path = Path.Combine(ConfigDir, StringDecoder.StringTable.Decode(~-441133307 ^ 441133524));
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                    return null;
                }
            }
            return path;
        }
        public static string GetProfilePath()
        {
            return profilePath;
        }
        public static void SetProfilePath(string
        path)
        {
            profilePath = path;
        }
        public static string ConfigDir
        {
            get
            {
                return configDir;
            }
            set
            {
                configDir = value;
            }
        }
        public static string GetArgsFile()
        {
            return argsFile;
        }
        public static void SetArgsFile(string
        path)
        {
            argsFile = path;
        }
        public static bool GetIsInitialized()
        {
            return isInitialized;
        }
        public static void SetIsInitialized(bool
        value)
        {
            isInitialized = value;
        }
        public static bool GetIsUnsaved()
        {
            return isUnsaved;
        }
        public static void SetIsUnsaved(bool
        value)
        {
            isUnsaved = value;
        }
        public static string AccessMode
        {
            get
            {
                return accessMode;
            }
            set
            {
                accessMode = value;
            }
        }
        /// <summary>
        /// Maps AccessMode to one of two strings: the first when it differs from the compared
        /// value, the second when it matches.
        /// </summary>
        public static string AccessModeString
        {
            get
            {
                if (!string.Equals(AccessMode, StringDecoder.StringTable.Decode(-1170865660 << 3 ^ -776990436)))
                {
                    return StringDecoder.StringTable.Decode(1895002470 << 6 ^ 1021073602);
                }
                return StringDecoder.StringTable.Decode(680576775 ^ 25235327 ^ 689031464);
            }
        }
        private static XmlElement GetRootElement()
        {
            return rootElement;
        }
        private static void SetRootElement(XmlElement
        element)
        {
            rootElement = element;
        }
        public static ObservableCollection<object> converterList
        {
            get
            {
                return converters;
            }
            set
            {
                converters = value;
            }
        }
        public static ObservableCollection<object> GetConverterCache()
        {
            return converterCache;
        }
        public static void SetConverterCache(ObservableCollection<object>
        cache)
        {
            converterCache = cache;
        }
        /// <summary>
        /// IsEnabled starts false, so no key can be read or written until a caller turns it on.
        /// </summary>
        static AppSettings()
        {
            PathSeparator = StringDecoder.StringTable.Decode(-223912704 ^ -223912866);
            FileExtension = StringDecoder.StringTable.Decode(unchecked(-1763872540 - -713022478) ^ -1050849912);
            IsEnabled = false;
            document = new XmlDocument();
        }
        public static void Initialize()
        {
            // The folder of the entry assembly, falling back to the executing assembly when there
            // is no entry assembly.
            BaseDirectoryLocator = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            // Three sources are tried in turn. Path.GetFullPath throws on a null or empty path,
            // which moves on to the next source. Only when all three fail does Initialize stop
            // with an exception.
            try
            {
                BaseDirectory = Path.GetFullPath(BaseDirectoryLocator);
            }
            catch
            {
                try
                {
                    BaseDirectory = Path.GetFullPath(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]));
                }
                catch
                {
                    try
                    {
                        BaseDirectory = Path.GetFullPath(AppContext.BaseDirectory);
                    }
                    catch
                    {
                        throw new Exception(StringDecoder.StringTable.Decode(unchecked(-(-1609289130)) ^ 1609288736));
                    }
                }
            }
            // Initialize ends here with an exception when the resolved folder does not exist, so
            // no path below gets set.
            if (!Directory.Exists(BaseDirectory))
            {
                File.WriteAllText(Path.Combine(BaseDirectory, StringDecoder.StringTable.Decode(-426549981 ^ -426550045)), StringDecoder.StringTable.Decode(~-1603794856 ^ 1603794357));
                throw new Exception(StringDecoder.StringTable.Decode(1593992540 << 3 ^ -132962082));
            }
            // These three folders sit inside the program folder and are only named here, not
            // created.
            ResourceDirectory = Path.Combine(BaseDirectory, StringDecoder.StringTable.Decode(unchecked(1805532067 - -120563118) ^ 1926095871));
            SetProfilePath(Path.Combine(BaseDirectory, StringDecoder.StringTable.Decode(1374600868 << 5 ^ 1037555264)));
            BackupDirectory = Path.Combine(BaseDirectory, StringDecoder.StringTable.Decode(-1602754747 ^ -1602755151));
            // Writability probe: a throwaway file is created with CreateNew, one byte is written
            // and the file is deleted. Any exception on the way sends control to the catch, which
            // moves the config folder out of the program folder.
            try
            {
                string testFile = Path.Combine(BaseDirectory, StringDecoder.StringTable.Decode(1264646485 ^ 1264646723));
                FileStream stream = new FileStream(testFile, FileMode.CreateNew);
                stream.WriteByte(55);
                stream.Dispose();
                File.Delete(testFile);
                // Writable program folder: the config folder is a subfolder of it.
                AccessMode = StringDecoder.StringTable.Decode(-1759011854 ^ -1759012146);
                ConfigDir = Path.Combine(BaseDirectory, StringDecoder.StringTable.Decode(unchecked(-1606615570 - 1868642915) ^ 819708197));
                if (!Directory.Exists(ConfigDir))
                {
                    Directory.CreateDirectory(ConfigDir);
                }
            }
            catch
            {
                // Fallback: the config folder goes under the current user's application-data
                // folder, and the other access-mode value is stored.
                ConfigDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringDecoder.StringTable.Decode(-1370536621 ^ -1370536321));
                if (!Directory.Exists(ConfigDir))
                {
                    Directory.CreateDirectory(ConfigDir);
                }
                AccessMode = StringDecoder.StringTable.Decode(765366781 ^ 765366971);
            }
            // Every data path below hangs off ConfigDir, so all of them follow the folder chosen
            // by the probe.
            configFile = Path.Combine(ConfigDir, StringDecoder.StringTable.Decode(127278220 ^ 392434325 ^ 284298581));
            SetSourcesConfigPath(Path.Combine(ConfigDir, StringDecoder.StringTable.Decode(1863313440 ^ 1863314246)));
            SetFiltersConfigPath(Path.Combine(ConfigDir, StringDecoder.StringTable.Decode(unchecked(-(-3760388)) ^ 3760772)));
            SetMachineConfigPath(Path.Combine(ConfigDir, StringDecoder.StringTable.Decode(787956813 ^ 573239215 ^ 215853176)));
            // The favorites index lives inside the machine config folder, not directly in
            // ConfigDir.
            SetFavoritesIndexPath(Path.Combine(GetMachineConfigPath(), StringDecoder.StringTable.Decode(-1172038139 ^ -1172038219)));
            HistoryFile = Path.Combine(ConfigDir, StringDecoder.StringTable.Decode(276557605 ^ 276556955));
            ReadersConfigFile = Path.Combine(ConfigDir, StringDecoder.StringTable.Decode(-701211825 ^ -701212523));
            SetArgsFile(Path.Combine(ConfigDir, StringDecoder.StringTable.Decode(-332500826 ^ -332500144)));
            ExtraConfigFile = Path.Combine(ConfigDir, StringDecoder.StringTable.Decode(-1603689337 ^ -1603690345));
            // Seeding runs only for the access mode compared here. Each missing file is copied
            // from the resource folder, and a failed copy is ignored, leaving the file absent.
            if (string.Equals(AccessMode, StringDecoder.StringTable.Decode(1039049470 ^ 1039049144)))
            {
                if (!File.Exists(configFile))
                {
                    try
                    {
                        File.Copy(Path.Combine(ResourceDirectory, StringDecoder.StringTable.Decode(-1786875047 ^ -1786875883)), configFile);
                    }
                    catch
                    {
                    }
                }
                if (!File.Exists(GetSourcesConfigPath()))
                {
                    try
                    {
                        File.Copy(Path.Combine(ResourceDirectory, StringDecoder.StringTable.Decode(-1772689222 ^ -1693005110 ^ 222306582)), GetSourcesConfigPath());
                    }
                    catch
                    {
                    }
                }
                if (!File.Exists(GetFiltersConfigPath()))
                {
                    try
                    {
                        File.Copy(Path.Combine(ResourceDirectory, StringDecoder.StringTable.Decode(1375337394 ^ 1375336498)), GetFiltersConfigPath());
                    }
                    catch
                    {
                    }
                }
                // The machine config is a folder, so existence is checked with Directory.Exists.
                // It is seeded by copying the whole folder, unlike the single files above.
                try
                {
                    if (!Directory.Exists(GetMachineConfigPath()))
                    {
                        // CopyFolder throws if any copy fails. The catch below then leaves
                        // whatever part of the folder was already copied.
                        CopyFolder(Path.Combine(ResourceDirectory, StringDecoder.StringTable.Decode(658157362 ^ 658156712)), GetMachineConfigPath());
                    }
                }
                catch
                {
                }
                if (!File.Exists(HistoryFile))
                {
                    try
                    {
                        File.Copy(Path.Combine(ResourceDirectory, StringDecoder.StringTable.Decode(592823856 << 4 ^ 895246526)), HistoryFile);
                    }
                    catch
                    {
                    }
                }
            }
            // Runs only when IsEnabled was set to true before Initialize. It makes sure the config
            // folder, an empty config file and two subfolders exist.
            if (IsEnabled)
            {
                try
                {
                    if (!Directory.Exists(ConfigDir))
                    {
                        Directory.CreateDirectory(ConfigDir);
                    }
                }
                catch
                {
                }
                try
                {
                    if (!File.Exists(configFile))
                    {
                        // The file is created empty and closed at once. An empty file fails to
                        // load as XML in the step below, which leads to a fresh root element being
                        // written into it.
                        File.Create(configFile).Dispose();
                    }
                }
                catch
                {
                }
                try
                {
                    if (!Directory.Exists(Path.Combine(ConfigDir, StringDecoder.StringTable.Decode(741087921 << 1 ^ 1482174794))))
                    {
                        Directory.CreateDirectory(Path.Combine(ConfigDir, StringDecoder.StringTable.Decode(-1662439585 ^ -1662440585)));
                    }
                }
                catch
                {
                }
                try
                {
                    if (!Directory.Exists(GetMachineConfigPath()))
                    {
                        Directory.CreateDirectory(GetMachineConfigPath());
                    }
                }
                catch
                {
                }
            }
            // If loading fails (missing, empty or malformed file), a new root element is added in
            // memory. It is written to disk only when IsEnabled is true and the file exists, since
            // Save checks for the file.
            try
            {
                document.Load(configFile);
            }
            catch (Exception)
            {
                document.AppendChild(document.CreateElement(StringDecoder.StringTable.Decode(82269834 >> 6 ^ 1284376)));
                if (IsEnabled)
                {
                    Save();
                }
            }
            // Caches the root for the timestamp writers. Key lookups reload and re-cache it on
            // their own.
            SetRootElement(document.DocumentElement);
            // A file in the resource folder is deleted on every start when present.
            string staleFile = Path.Combine(ResourceDirectory, StringDecoder.StringTable.Decode(9307 ^ 8201));
            if (File.Exists(staleFile))
            {
                File.Delete(staleFile);
            }
        }
        /// <summary>Copies a folder with all its files and subfolders.</summary>
        static void CopyFolder(string from, string to)
        {
            // The target folder is created first so the file copies below have somewhere to go.
            // File.Copy does not overwrite, so an existing target file makes it throw, and the
            // exception goes back to the caller.
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            // Recursion keeps the relative layout: each subfolder is copied under the target
            // folder with the same name.
            foreach (var dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
        private static void WriteTimestamp(string
        attributeName)
        {
            // Does nothing before Initialize has set a root, or while IsEnabled is false.
            if (document == null || GetRootElement() == null || !IsEnabled)
            {
                return;
            }
            try
            {
                // The timestamp is kept as an attribute on the root element. The attribute is
                // added on first use and overwritten afterwards.
                XmlAttribute found = GetRootElement().Attributes.GetNamedItem(attributeName) as XmlAttribute;
                if (found == null)
                {
                    found = document.CreateAttribute(attributeName);
                    GetRootElement().Attributes.Append(found);
                }
                // Date and time follow the current culture's short-date and long-time formats, so
                // the stored text differs between machines with different settings.
                DateTime now = DateTime.Now;
                string datePart = now.ToShortDateString();
                string separator = StringDecoder.StringTable.Decode(unchecked(-(-3760388)) ^ 3761526);
                // The time part comes from the same reading of the clock as the date part.
                found.InnerText = datePart + separator + now.ToLongTimeString();
                // Writes at once. Any failure in this block is swallowed, so a start or exit is
                // never stopped by a timestamp.
                Save();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Records the start time under one attribute name from the string table.
        /// </summary>
        public static void WriteLastStart()
        {
            WriteTimestamp(StringDecoder.StringTable.Decode(-1525980920 ^ -1525979792));
        }
        /// <summary>
        /// Same as WriteLastStart, under a different attribute name.
        /// </summary>
        public static void WriteLastExit()
        {
            WriteTimestamp(StringDecoder.StringTable.Decode(-647845059 >> 1 ^ -323923688));
        }
        /// <summary>
        /// Writes the document only when configFile is set and exists. Write errors are
        /// swallowed, so callers cannot tell whether a save succeeded.
        /// </summary>
        public static void Save()
        {
            if (!string.IsNullOrEmpty(configFile) && File.Exists(configFile))
            {
                try
                {
                    document.Save(configFile);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Returns the element at the key's path, creating every missing element on the way, or
        /// null when the file cannot be loaded, has no root, or the key is empty.
        /// </summary>
        private static XmlElement GetOrCreateElement(string
        key)
        {
            try
            {
                // Each call reloads configFile, so the element is found in the file's current
                // contents rather than in earlier in-memory state.
                document.Load(configFile);
                SetRootElement(document.DocumentElement);
                if (GetRootElement() == null)
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            if (GetRootElement() == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            // The key is split into path segments, and empty segments are dropped. For example,
            // "a//b" walks to a then b. Each missing segment is appended as a child of the
            // previous one. The separators are the string table's one and those Path.Combine puts
            // between the callers' parts.
            List<string> parts = key.Split(new string[] { StringDecoder.StringTable.Decode(~1809150786 ^ -1809151953), Path.DirectorySeparatorChar.ToString(), Path.AltDirectorySeparatorChar.ToString() }, StringSplitOptions.RemoveEmptyEntries).ToList();
            XmlElement parent = GetRootElement();
            XmlElement element = null;
            bool created = false;
            // Walks one level per segment. For key "a/b" with "a" present and "b" missing, "a" is
            // reused, "b" is appended under it and created becomes true. The returned element is
            // "b".
            foreach (string part in parts)
            {
                // The XmlNode name indexer returns the first child element with that name, so
                // duplicate siblings are never reached.
                element = parent[part] as XmlElement;
                if (element == null)
                {
                    element = document.CreateElement(part);
                    parent.AppendChild(element);
                    created = true;
                }
                parent = element;
            }
            // Saves only when the path grew. A plain read of an existing key does not write the
            // file.
            if (created)
            {
                Save();
            }
            return element;
        }
        /// <summary>
        /// Stores the value's text form at the key and saves. It does nothing while IsEnabled is
        /// false or when the element cannot be found or made.
        /// </summary>
        public static void SetValue(string
        key, object value)
        {
            if (!IsEnabled)
            {
                return;
            }
            XmlElement element = GetOrCreateElement(key);
            if (element == null)
            {
                return;
            }
            element.InnerText = value != null ? value.ToString() : null;
            Save();
        }
        /// <summary>
        /// Even a read creates and saves a missing path. A key that did not exist therefore comes
        /// back as an empty string, not null. Null comes back only while IsEnabled is false or when
        /// loading fails.
        /// </summary>
        public static string GetValue(string
        key)
        {
            if (!IsEnabled)
            {
                return null;
            }
            XmlElement element = GetOrCreateElement(key);
            if (element == null)
            {
                return null;
            }
            return element.InnerText;
        }
        /// <summary>
        /// Missing, empty or unparsable text gives defaultValue, which is NaN unless given. Parsing
        /// uses the current culture, so "3.5" gives 3.5 only where "." is the decimal separator.
        /// </summary>
        public static double ReadDouble(string
        key, double
        defaultValue = double.NaN)
        {
            double result = 0;
            if (double.TryParse(GetValue(key), out result))
            {
                return result;
            }
            return defaultValue;
        }
        /// <summary>
        /// Example: stored "42" gives 42, while a fresh key (empty text) or "4x" gives
        /// defaultValue, which is 0 unless given.
        /// </summary>
        public static int ReadInt(string
        key, int
        defaultValue = 0)
        {
            int result = 0;
            if (int.TryParse(GetValue(key), out result))
            {
                return result;
            }
            return defaultValue;
        }
        /// <summary>
        /// Only text that bool.TryParse accepts, such as "True" or "false" in any case, gives a
        /// value. Anything else gives defaultValue, which is null unless given.
        /// </summary>
        public static bool? ReadBool(string
        key, bool?
        defaultValue = default)
        {
            bool result = false;
            if (bool.TryParse(GetValue(key), out result))
            {
                return result;
            }
            return defaultValue;
        }
        /// <summary>
        /// Any parse failure, including null text, is swallowed and gives the default Point (0,0).
        /// </summary>
        public static Point ReadPoint(string
        key)
        {
            string text = GetValue(key);
            Point point = default(Point);
            try
            {
                point = Point.Parse(text);
            }
            catch
            {
            }
            return point;
        }
        /// <summary>
        /// A path starting with the string-table token, compared ignoring case, has that token
        /// replaced by a subfolder of BaseDirectory. Other paths come back unchanged. Replace swaps
        /// every occurrence of the token, not only the first.
        /// </summary>
        public static string ExpandBasePath(string
        path)
        {
            if (!string.IsNullOrEmpty(path) && path.StartsWith(StringDecoder.StringTable.Decode(unchecked(374262335 + 511662884) ^ 885924347), StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(StringDecoder.StringTable.Decode(-1759011854 ^ -1759010966), Path.Combine(BaseDirectory, StringDecoder.StringTable.Decode(2126540264 ^ 2126539130)));
            }
            return path;
        }
        /// <summary>The folder of the program's data files, ending in a separator.</summary>
        public static string GetDataFolder()
        {
            // Example: a ConfigDir of "C:\\app\\cfg\\" becomes "C:\\app\\cfg/". Trailing slashes
            // are trimmed, and exactly one "/" is added.
            return ConfigDir.TrimEnd('\\', '/') + "/";
        }
        /// <summary>A folder of that name in the data folder, made if missing.</summary>
        public static string GetFolder(string name)
        {
            string path = GetDataFolder() + name;
            // CreateDirectory does nothing when the folder already exists, so repeated calls are
            // harmless.
            Directory.CreateDirectory(path);
            return path;
        }
        /// <summary>
        /// Reverse of ExpandBasePath. The path must start with BaseDirectory, ignoring case, and
        /// only the part matching the named subfolder of BaseDirectory is turned back into the
        /// token. A path elsewhere under BaseDirectory stays unchanged.
        /// </summary>
        public static string CollapseBasePath(string
        path)
        {
            if (!string.IsNullOrEmpty(path) && path.StartsWith(BaseDirectory, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(Path.Combine(BaseDirectory, StringDecoder.StringTable.Decode(-1322483669 ^ -1322482503)), StringDecoder.StringTable.Decode(1781470142 ^ 1781471014));
            }
            return path;
        }
        /// <summary>
        /// Clears the stored state of one tab type by writing an empty string. The key is a fixed
        /// segment plus the tab's type name, joined with a directory separator that
        /// GetOrCreateElement splits on.
        /// </summary>
        internal static void ResetTabState(LightLib.LibTabItem
        tab)
        {
            SetValue(Path.Combine(StringDecoder.StringTable.Decode(393710294 ^ 393711176), tab.myType.ToString()), "");
        }
        /// <summary>
        /// When selected is false, both captions are written as empty strings, clearing the stored
        /// selection. Under a genre parent, the parent's caption and the item's caption are stored
        /// under two keys. Otherwise only the item's caption is stored.
        /// </summary>
        public static void SaveItemState(LightLib.LibItem
        item, bool
        selected)
        {
            string itemCaption = selected ? item.Caption : "";
            string parentCaption = selected ? item.parent.Caption : "";
            if (item.parent.myType == LightLib.dataType.genre)
            {
                SetValue(Path.Combine(item.configName, StringDecoder.StringTable.Decode(962706631 ^ 962705413)), parentCaption);
                SetValue(Path.Combine(item.configName, StringDecoder.StringTable.Decode(406859924 ^ 406860868)), itemCaption);
                return;
            }
            SetValue(Path.Combine(item.configName, StringDecoder.StringTable.Decode(-1753879936 ^ -1753878960)), itemCaption);
        }
        /// <summary>
        /// Returns the group index and the item index. -1 means not found, and for a non-genre
        /// collection the first slot always stays -1.
        /// </summary>
        public static int[] FindItemIndices(LightLib.LibCollection
        collection)
        {
            CaptionMatcher matcher = new CaptionMatcher();
            int[] indices = new int[] { -1, -1 };
            if (collection == null || collection.itemsList == null)
            {
                return indices;
            }
            // Genre collections are searched in two steps. The stored genre caption picks a group,
            // and only when a group matches is the item caption read under that group's config
            // name and looked up in its items.
            if (collection.myType == LightLib.dataType.genre)
            {
                matcher.genreCaption = GetValue(Path.Combine(collection.configName, StringDecoder.StringTable.Decode(-1170865660 << 3 ^ -776989470)));
                indices[0] = collection.groupList.FindIndex(matcher.MatchGroup);
                if (indices[0] != -1)
                {
                    collection = collection.groupList[indices[0]];
                    matcher.caption = GetValue(Path.Combine(collection.configName, StringDecoder.StringTable.Decode(66552149 ^ 1123132624 ^ 1090920789)));
                    indices[1] = collection.itemsList.FindIndex(matcher.MatchItemInGenre);
                }
            }
            else
            {
                // A flat collection needs one lookup: the stored caption against its own items.
                matcher.caption = GetValue(Path.Combine(collection.configName, StringDecoder.StringTable.Decode(unchecked(-(-523192687)) ^ 523193791)));
                indices[1] = collection.itemsList.FindIndex(matcher.MatchItem);
            }
            return indices;
        }
        public static void SaveCollectionCaption(LightLib.LibCollection
        collection, string
        caption)
        {
            SetValue(Path.Combine(collection.configName, StringDecoder.StringTable.Decode(unchecked(-(736646377)) ^ -736645173)), caption);
        }
        public static string ReadCollectionCaption(LightLib.LibCollection
        collection)
        {
            if (collection == null)
            {
                return null;
            }
            return GetValue(Path.Combine(collection.configName, StringDecoder.StringTable.Decode(-899051267 << 3 ^ 1397523252)));
        }
        /// <summary>
        /// Only the first three values are stored, each under its own subkey below a fixed segment
        /// appended to key. Extra values are skipped and an empty key stores nothing.
        /// </summary>
        public static void SaveSelections(string
        key, string[] values)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            key = Path.Combine(key, StringDecoder.StringTable.Decode(-1602754747 ^ -1602755671));
            for (int index = 0; index < values.Count(); index++)
            {
                string value = values[index];
                switch (index)
                {
                    case 0:
                        SetValue(Path.Combine(key, StringDecoder.StringTable.Decode(1374600868 << 5 ^ 1037553786)), value);
                        continue;
                    case 1:
                        SetValue(Path.Combine(key, StringDecoder.StringTable.Decode(-1568698157 ^ -1568696871)), value);
                        continue;
                    case 2:
                        // Index 2 leaves the switch and is stored by the statement after it.
                        // Indices 0 and 1 continue before reaching it.
                        break;
                    default:
                        continue;
                }
                SetValue(Path.Combine(key, StringDecoder.StringTable.Decode(962706631 ^ 962705887)), value);
            }
        }
        /// <summary>
        /// Always returns three slots in the same order SaveSelections writes them. A slot is null
        /// only while IsEnabled is false or the file fails to load, and empty for a subkey that was
        /// never stored.
        /// </summary>
        public static string[] ReadSelections(string
        key)
        {
            string[] values = new string[3];
            if (string.IsNullOrEmpty(key))
            {
                return values;
            }
            key = Path.Combine(key, StringDecoder.StringTable.Decode(~1809150786 ^ -1809151919));
            values[0] = GetValue(Path.Combine(key, StringDecoder.StringTable.Decode(-1759011854 ^ -1759011064)));
            values[1] = GetValue(Path.Combine(key, StringDecoder.StringTable.Decode(-963317912 ^ -963319198)));
            values[2] = GetValue(Path.Combine(key, StringDecoder.StringTable.Decode(706274618 ^ -1942160267 ^ -1507582889)));
            return values;
        }
        /// <summary>
        /// Holds the captions for the FindIndex predicates. A caption matches when it equals the
        /// stored one, ignoring case.
        /// </summary>
        private sealed class CaptionMatcher
        {
            /// <summary>
            /// Caption compared against each group in the genre step.
            /// </summary>
            public string genreCaption;
            /// <summary>
            /// Caption compared against each item, in both the genre step and the flat case.
            /// </summary>
            public string caption;
            public CaptionMatcher()
            {
            }
            /// <summary>
            /// string.Compare with ignoreCase true counts two nulls as equal. A null stored caption
            /// therefore matches only a group whose Caption is also null.
            /// </summary>
            internal bool MatchGroup(LightLib.LibCollection
            item)
            {
                return string.Compare(item.Caption, genreCaption, true) == 0;
            }
            /// <summary>
            /// Used for items inside the group chosen by MatchGroup.
            /// </summary>
            internal bool MatchItemInGenre(LightLib.LibItem
            item)
            {
                return string.Compare(item.Caption, caption, true) == 0;
            }
            /// <summary>
            /// Used for items of a collection that is not a genre.
            /// </summary>
            internal bool MatchItem(LightLib.LibItem
            item)
            {
                return string.Compare(item.Caption, caption, true) == 0;
            }
        }
    }
}
