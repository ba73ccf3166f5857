using System;
using System.IO;
using System.Text;
using System.Xml;

namespace LightLib
{
    public static class myExtends
    {
        /// <summary>The value as T, or T's default when it is not one.</summary>
        public static T As<T>(this object o) => o is T t ? t : default(T);
    }

    /// <summary>Command names of the favourites menu (resource keys and XML element names).</summary>
    public static class WrapCommand
    {
        public const string Command_MenuItemActive = "MenuItemActive";
        public const string Command_MenuItemAdd = "MenuItemAdd";
        public const string Command_Import = "Import";
        public const string Command_Export = "Export";
        public const string Command_Favorites = "Favorites";
    }

    public static class Param
    {
        /// <summary>Extension of the archives a catalog folder holds.</summary>
        public const string ArchiveExtension = ".zip";
        /// <summary>Name of the folders a catalog scan skips.</summary>
        public const string IgnoredFolderName = "ignore";

        /// <summary>The text, "" for null.</summary>
        public static string EmptyIfNull(string s) => s ?? "";
    }

    /// <summary>Message ids of the string table.</summary>
    public static class IDS
    {
        public const int IDS_FILTER = 2;
    }

    /// <summary>XPaths of a data file: the section list under the root, and each section.</summary>
    public static class docDefaults
    {
        public const string children = "*";
        public const string d = "*";
    }

    public static class StringExtends
    {
        /// <summary>Adds an item to a list written on one line.</summary>
        public static StringBuilder Line(this StringBuilder sb, string s)
        {
            if (sb.Length > 0) sb.Append(", ");
            return sb.Append(s);
        }

        public static double Round(this double d) => Math.Round(d);

        public static string Slice(this string s, int start, int length) => s.Substring(start, length);

        /// <summary>The language a code names, in its own language ("ru" gives "русский").</summary>
        public static string ToNativeLanguageName(this string code) => new System.Globalization.CultureInfo(code).NativeName;

        /// <summary>Reads the text as a number into value; false when it is none.</summary>
        public static bool To(this string s, ref double value)
        {
            if (!double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d)) return false;
            value = d;
            return true;
        }

        public static string addParenthesis(this string s) => string.IsNullOrEmpty(s) ? s : "(" + s + ")";

        /// <summary>The archive column of a loose file: its folder.</summary>
        public static string NotInArc(this string path) => path == null ? null : Path.GetDirectoryName(path);

        /// <summary>The entry column of a loose file: its name.</summary>
        public static string NotInLib(this string path) => path == null ? null : Path.GetFileName(path);
    }
}

namespace LightLib
{
    /// <summary>
    /// The quick links: the mode commands (a LinkCommand each, its data the mode's dataType) that
    /// the modes keep in step with their visibility. Whoever builds the mode commands adds them
    /// here before the modes are made.
    /// </summary>
    public static class QuickLinks
    {
        public static readonly System.Collections.Generic.List<LinkCommand> qLinks = new System.Collections.Generic.List<LinkCommand>();
    }
}

namespace LightLib.Utils
{
    /// <summary>Short forms for the data files' XML.</summary>
    public static class XmlExtends
    {
        public static XmlElement AsXmlElement(this XmlNode node) => node as XmlElement;

        public static void SetValue(this XmlNode node, object value) => node.InnerText = value?.ToString() ?? "";

        public static XmlElement Init(this XmlDocument doc, string name) => doc.CreateElement(name);

        public static void Set(this XmlNode node, string value) => node.InnerText = value ?? "";

        public static string Get(this XmlNode node) => node.InnerText;

        public static XmlNode Add(this XmlNode node, XmlNode child) => node.AppendChild(child);
    }
}
