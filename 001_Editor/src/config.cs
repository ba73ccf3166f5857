/*
 * Holds application-wide paths and settings in static members, and reads and writes settings in an
 * XML file. init must run first: it finds the executable's folder, decides by a test write whether
 * that folder is writable, and from that picks the settings folder and the access mode. The typed
 * getters go through GetString, and they and SetData reload the file through verify, which finds
 * or creates the element named by a backslash-separated path. Reads and writes only happen when
 * IsRuntimeMode is true; otherwise getters return null or their defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Xml;

namespace Editor
{
    public static class config
    {
        public static Action DoEvents { get; set; }
        public static Window MainWindow { get; set; }
        public static string Name{get; set;} = "config.ini";
        public static string ExeDir;
        public static string exeConfigDir;
        /// <summary>
        /// Creates ConfigDir\Temp on first use and returns null if it cannot be created; it depends
        /// on ConfigDir, so it is only meaningful after init.
        /// </summary>
        public static string TempDir {  get { 
                string path = ConfigDir + "\\Temp";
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
            } }
        public static string configFile { get; set; }
        public static string ConfigDir { get; set; }
        public static string ExeFile;
        public static string HelpFile;
        public static string IndexDirName {  get { return Base.config.IndexDirName; } }
        /// <summary>
        /// These paths start with a backslash and carry no root, so callers append them to a base
        /// folder.
        /// </summary>
        public static string bookInpx { get { return "\\" + IndexDirName + "\\book.inpx"; } }
        public static string bookZip { get { return "\\" + IndexDirName + "\\book.zip"; } }
        public static string editZip { get { return "\\" + IndexDirName + "\\edit.zip"; } }
        public static string annoZip {  get { return Base.config.annoZip; } }
        public static string annoTempZip { get { return "\\" + IndexDirName + "\\annoTmp.zip"; } }
        public static string dataInpName { get { return "data.inp"; } }
        public static string readersFile;
        public static string sharedFileName
        {
            get
            {
                // The folder is not created here, only the path is built.
                string dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\LightLib_Temp";
                return dir + "\\shared.txt";
            }
        }
        public static string AccessMode { get; set; }
        public static string AccessModeString
        {
            // Only "A" maps to Admin; "G", null or any other value reads as Guest.
            get { return AccessMode == "A" ? "Admin" : "Guest"; }
        }
        public static string emptyItem = "<нет выбора>";
        public static string unsortedCaption = "Разное";
        public static bool IsRuntimeMode = false;
        private static XmlDocument Doc = new XmlDocument();
        private static XmlElement Root { get; set; }

        public static SynchronizationContext context;

        public static bool IsLoaded { get; set; }
        /// <summary>
        /// A second call does nothing because IsLoaded is checked first. Failure to find or confirm
        /// the executable folder throws, after a message box when the folder does not exist.
        /// </summary>
        public static void init()
        {
            if (IsLoaded) return;

            ExeFile = Assembly.GetExecutingAssembly().Location.Trim();
            // Each fallback source for the folder is tried only when the previous one threw.
            try
            {
                ExeDir = Path.GetDirectoryName(ExeFile);
            }
            catch
            {
                try
                {
                    ExeDir = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0].Trim());
                }
                catch
                {
                    try
                    {
                        ExeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                    }
                    catch
                    {
                        throw new Exception("MainDirectory not located");
                    }
                }
            }

            if (!Directory.Exists(ExeDir))
            {
                MessageBox.Show(ExeDir + "\r\nТакой папки нет.\r\nОшибка при запуске.", "Directory not exists");
                throw new Exception("Environment.GetCommandLinesArgs()[0]\r\nПолучена ошибка.");
            }

            const string configDir = "\\config\\editor";
            exeConfigDir = ExeDir + configDir;
            HelpFile = ExeDir + "\\help\\help.html";

            // The test file is made with CreateNew and deleted at once; if any step throws, the
            // folder counts as not writable and guest mode is used.
            try
            {
                string tstFile = ExeDir + "\\file.tmp";
                FileStream fs = new FileStream(tstFile, FileMode.CreateNew);
                fs.WriteByte(55);
                fs.Close();
                File.Delete(tstFile);

                AccessMode = "A";
                // Admin mode keeps settings beside the executable in config\editor.
                ConfigDir = ExeDir + configDir;
                if (!Directory.Exists(ConfigDir))
                {
                    Directory.CreateDirectory(ConfigDir);
                }
            }
            catch
            {
                // Guest mode keeps settings in the user's roaming application data folder.
                ConfigDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LightLib 1";
                if (!Directory.Exists(ConfigDir))
                {
                    Directory.CreateDirectory(ConfigDir);
                }
                AccessMode = "G";
            }

            configFile = ConfigDir + "\\" + Name;
            readersFile = ConfigDir + "\\readers.ini";
            // A guest gets a copy of the bundled settings file when none exists; a failed copy is
            // ignored, and loading then falls back to an empty root.
            if (AccessMode == "G")
            {
                if (!File.Exists(configFile))
                {
                    try
                    {
                        File.Copy(exeConfigDir + "\\" + Name, configFile);
                    }
                    catch
                    {
                    }
                }
            }
            if (IsRuntimeMode)
            {
                try
                {
                    if (!Directory.Exists(ConfigDir))
                    {
                        Directory.CreateDirectory(ConfigDir);
                    }
                }
                catch { }
                try
                {
                    if (!File.Exists(configFile))
                    {
                        // An empty file is created because Save only writes to a file that already
                        // exists.
                        File.Create(configFile).Close();
                    }
                }
                catch { }
            }

            try
            {
                // An empty or invalid file throws here; the catch then builds a lone "config" root
                // in memory and writes it to disk only in runtime mode.
                Doc.Load(configFile);
            }
            catch (Exception)
            {
                Doc.AppendChild(Doc.CreateElement("config"));
                if (IsRuntimeMode)
                {
                    Save();
                }
            }
            // The root is the document element, after any XML declaration or comment.
            Root = Doc?.DocumentElement;
            // Runs after the settings document is ready and before IsLoaded is set.
            Base.TitleGenres.init();
            IsLoaded = true;
        }

        /// <summary>
        /// Does nothing when the file is missing or the path is unset, and write errors are
        /// swallowed.
        /// </summary>
        public static void Save()
        {
            if (!string.IsNullOrEmpty(configFile) && File.Exists(configFile))
            {
                try
                {
                    Doc.Save(configFile);
                }
                catch { }
            }
        }

        /// <summary>
        /// Reloads the file on every call, so edits made elsewhere are seen, then walks the path
        /// one element per segment. For example, "Window\Main\Left" resolves Root/Window/Main/Left,
        /// creating any missing element and saving once if it created one. Load errors, a missing
        /// root or an empty path give null.
        /// </summary>
        static private XmlElement verify(string path)
        {
            #pragma warning disable CA1031
            try
            {
                Doc.Load(configFile);
                Root = Doc.DocumentElement;
                if (Root == null) return null;
            }
            catch (Exception)
            {
                return null;
            }
            #pragma warning restore CA1031
            if (String.IsNullOrEmpty(path)) return null;
            List<string> arr = path.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            XmlElement cur = Root;
            XmlElement next = null;
            bool mod = false;
            foreach (string name in arr)
            {
                // The indexer returns the first child element with that name, so duplicate names
                // resolve to the first one.
                next = cur[name];
                if (next == null)
                {
                    next = Doc.CreateElement(name);
                    cur.AppendChild(next);
                    mod = true;
                }
                cur = next;
            }
            if (mod)
            {
                Save();
            }
            return next;
        }

        public static void SetData(string path, object value)
        {
            if (!IsRuntimeMode) return;
            XmlElement el = verify(path);
            if (el == null) return;
            // A null value stores an empty string, which the typed getters then treat as
            // unparsable.
            el.InnerText = value?.ToString();
            Save();
        }

        public static string GetString(string path)
        {
            if (!IsRuntimeMode)
                return null;
            var el = verify(path);
            return el?.InnerText;
        }

        public static double GetDouble(string path, double def = double.NaN)
        {
            string str = GetString(path);
            // Parsing uses the current culture; a missing, empty or malformed value returns def.
            return double.TryParse(str, out double i) ? i : def;
        }

        public static int GetInt(string path, int def = 0)
        {
            string str = GetString(path);
            return int.TryParse(str, out int i) ? i : def;
        }

        public static bool? GetBool(string path, bool? def = null)
        {
            string str = GetString(path);
            return bool.TryParse(str, out bool i) ? (bool?)i : def;
        }

        public static Point GetPoint(string path)
        {
            string str = GetString(path);
            Point result = new Point();
            try
            {
                // A null or malformed string leaves the default point (0,0).
                result = Point.Parse(str);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// A leading "?" stands for the executable folder plus a backslash, so with ExeDir D,
        /// "?books\a" becomes "D\books\a". Replace rewrites every "?" in the name, not only the
        /// first.
        /// </summary>
        public static string DecodeFullName(string fname)
        {
            if (!string.IsNullOrWhiteSpace(fname) && fname.StartsWith("?"))
            {
                fname = fname.Replace("?", ExeDir + "\\");
            }
            return fname;
        }

        /// <summary>
        /// The reverse of DecodeFullName: "D\books\a" becomes "?books\a". A name equal to ExeDir
        /// itself has no following backslash and is returned unchanged.
        /// </summary>
        public static string CodeFullName(string fname)
        {
            if (!string.IsNullOrWhiteSpace(fname) && fname.StartsWith(ExeDir))
            {
                fname = fname.Replace(ExeDir + "\\", "?");
            }
            return fname;
        }
    }
}
