/*
 * Keeps program settings in one XML document whose root element is named config, and finds the
 * program directory and its data subfolders. The caller sets configFile, then calls init, which
 * finds ExeDir through up to three fallbacks, prepares the library folder, and loads or creates
 * the document. Every getter and SetData goes through verify. It reloads the file from disk, walks
 * a dot-separated path of child elements, creates any that are missing and saves. Typed getters
 * parse the element text and return a default when parsing fails; all state is static and shared
 * process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;

namespace LParser
{
    internal static class config
    {
        #region ------------------- путь до файла и запуска ----------------------------

        internal static string ExeDir;
        internal static string ExeFile;
        internal static string historyFile;
        internal static string readersFile;
        internal static string sharedFileName { get; private set; }
        internal static string configFile { get; set; }
        internal static string ConfigDir { get; set; }

        /// <summary>
        /// Same folder name that init combines with ExeDir to build LibrusecDir.
        /// </summary>
        internal static string InpxDirName { get { return "lib.rus.ec"; } }
        internal static string InpxLastName { get { return @"lib.rus.ec\last\"; } }
        /// <summary>Round-trip format of the stored Last-Modified dates, compared as strings.</summary>
        internal static string DateFormat { get { return "o"; } }
        /// <summary>
        /// Same subfolder that init appends to ExeDir to build ConfigDir.
        /// </summary>
        internal static string IndexDirName { get { return @"Данные\"; } }

        public static string LibrusecDir { get; private set; }

        internal static bool IsLoading { get; set; }
        internal static bool IsExternalOpened { get; set; } // установка запрета на сохранение настроек если они открыты внешним приложением

        internal static string AccessMode { get; set; }
        /// <summary>
        /// Only the exact value "SAFE" selects the first label; null or any other value selects the
        /// second.
        /// </summary>
        internal static string AccessModeString { get { return AccessMode == "SAFE" ? "ПЕСОЧНИЦА - НЕ ЗАКРЫВАТь" : "ОТКРЫТО ДЛЯ ДРУГОГО ПРИЛОЖЕНИЯ"; } }

        internal static string previewBody;
        internal static bool IsRuntimeMode = false;
        internal static bool IsDesignMode = false;
        #endregion

        #region ---------------- СЭНДБОКС-------------------

        /// <summary>
        /// Starts null; nothing in this class assigns or reads it.
        /// </summary>
        static internal System.Threading.SynchronizationContext context = null;

        #endregion

        #region ------------- дерево конфигурации -------------
        private static XmlDocument doc { get; set; }
        private static XmlElement root { get; set; }

        // конструктор - создание документа конфигурации
        static config()
        {
            // Field initializers run before this body, so IsDesignMode is still false here and
            // IsRuntimeMode always ends up true.
            IsRuntimeMode = !IsDesignMode;
            doc = new XmlDocument();
            doc.XmlResolver = null;
        }

        /// <summary>
        /// Requires configFile to be set first; if it is null, or the file is missing or malformed,
        /// Load throws and a fresh empty config element is used.
        /// </summary>
        internal static void init()
        {
            ExeFile = Assembly.GetExecutingAssembly().Location.Trim();
            // Each fallback runs only when the previous way of getting the directory throws; if
            // all three throw, init stops with an exception.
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
                        throw new Exception("ДИРЕКТОРИЯ ПРОГРАММЫ НЕ НАЙДЕНА");
                    }
                }
            }
            // A path that was computed but does not exist stops startup after the path is shown to
            // the user.
            if (!Directory.Exists(ExeDir))
            {
                MessageBox.Show(ExeDir + "\n" + "Директория не найдена", "Ошибка");
                throw new Exception("В песочнице надо ЛШРП в ПРАВА ЗАПИСИ разрешить запуск");
            }

            ConfigDir = ExeDir + @"\Данные\";
            LibrusecDir = Path.Combine(ExeDir, "lib.rus.ec");

            // A failure to create the library folder is ignored, so LibrusecDir may point to a
            // folder that does not exist.
            try
            {
                if (!Directory.Exists(LibrusecDir))
                    Directory.CreateDirectory(LibrusecDir);
            }
            catch
            {
            }

            try
            {
                doc.Load(configFile);
            }
            catch (Exception)
            {
                // If this save fails or configFile is empty, later verify calls cannot load the
                // file and return null, so settings are then neither read nor written.
                doc.AppendChild(doc.CreateElement("config"));
                if (IsRuntimeMode)
                    Save();
            }
            // The document element is the root, so a declaration or comment before it is skipped.
            root = doc.DocumentElement;
        }

        internal static void Save()
        {
            // Saving creates the file when it is missing; write errors are swallowed and the
            // in-memory document is kept.
            if (string.IsNullOrEmpty(configFile))
                return;
            try
            {
                doc.Save(configFile);
            }
            catch { }
        }
        
        // ищет элемент по указанному пути - разделитель "." 
        // если элемент не найден - создается полный путь
        private static XmlElement verify(string path)
        {
            XmlElement found = null;
            XmlElement current = null; // last found
            bool change = false;                    // change flag

            try
            {
                // The file is reloaded on every lookup and the in-memory document is replaced, so
                // changes made to the file by another program are seen.
                doc.Load(configFile);
            }
            catch (Exception)
            {
                return null;
            }
            root = doc.DocumentElement;

            if (root == null)
                return null;
            if (String.IsNullOrEmpty(path))
                return null;

            // Example: "Window.Size.Width" gives Window, Size, Width; empty pieces are dropped, so
            // "a..b" is the same path as "a.b", and a path of only dots gives no names and a null
            // result.
            List<string> names = path.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

            current = root;
            found = null;
            change = false;

            foreach (var name in names)      
            {                
                // The indexer returns the first child element with that name, so duplicate
                // siblings after the first are never reached.
                found = current[name];
                if (found == null)
                {
                    found = doc.CreateElement(name);
                    current.AppendChild(found);
                    change = true;
                }
                current = found;
            }
            if (change)
                Save();
            // For a path that already existed no save happens; a newly created element has empty
            // text.
            return found;                                      // return last found
        }


        #endregion

        #region  --------------- API ----------------
        internal static void SetData(string path, object value)
        {            
            if (!IsRuntimeMode)
                return;            
            XmlElement el = verify(path);
            if (el == null)
                return;
            // verify may already have saved once for new elements, so setting a new path writes
            // the file twice.
            el.InnerText = value != null ? value.ToString() : null;
            Save();
        }

        internal static string GetString(string path)
        {
            if (!IsRuntimeMode)
                return null;
            // Reading a missing path creates it in the file, so getters also write; a new element
            // gives an empty string.
            var obj = verify(path);
            if (obj == null)
                return null;
            return obj.InnerText;
        }

        internal static double GetDouble(string path, double def = Double.NaN)
        {
            double d;
            // Parsing uses the current culture, so the decimal separator depends on locale; empty
            // or null text gives def, which is NaN by default.
            if (Double.TryParse(GetString(path), out d))
                return d;
            return def;
        }

        internal static GridLength GetDoubleGrid(string path)
        {
            double d;
            if (Double.TryParse(GetString(path), out d))
                return new GridLength(d,GridUnitType.Star);
            // Missing or unparsable text gives a star width of 0.12; a stored 2 gives 2*.
            return new GridLength(0.12, GridUnitType.Star);
        }

        internal static int GetInt(string path, int def = 0)
        {
            int i;
            if (Int32.TryParse(GetString(path), out i))
                return i;
            return def;
        }
        internal static bool? GetBool(string path, bool? def = null)
        {
            bool b;
            // Boolean.TryParse accepts "True" or "false" in any letter case; numbers such as "1"
            // return def.
            if (Boolean.TryParse(GetString(path), out b))
                return b;
            return def;
        }

        internal static Point GetPoint(string path)
        {
            string str = GetString(path);
            Point d = default(Point);
            // Null or bad text makes Parse throw; the exception is swallowed and the point stays
            // at 0,0.
            try
            { d = Point.Parse(str); }
            catch
            {  }
            return d;
        }

        internal static string DecodeFullName(string fname)
        {
            if (string.IsNullOrWhiteSpace(fname))
                return fname;
            // Example with ExeDir C:\App: "..\books" becomes "C:\App.\books"; Replace swaps every
            // "..", not only the leading one.
            if (fname.StartsWith(".."))
                fname = fname.Replace("..", ExeDir + ".");
            return fname;
        }
        internal static string CodeFullName(string fname)
        {
            if (string.IsNullOrWhiteSpace(fname))
                return fname;
            // Only ExeDir followed by a dot is swapped back, so "C:\App.\books" returns to
            // "..\books", while "C:\App\books" starts with ExeDir but stays unchanged.
            if (fname.StartsWith(ExeDir))
                fname = fname.Replace(ExeDir + ".", "..");
            return fname;
        }

        #endregion
    }
}
