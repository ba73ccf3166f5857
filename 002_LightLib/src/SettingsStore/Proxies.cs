using System;
using System.IO;
using System.Reflection;
using System.Xml;

// The small holders through which AppSettings (and LinkMenuMarker, BaseItem) make plain .NET
// calls: each Invoke runs the call its selector field names, as the comments at the callers say.

internal delegate bool TryParser<T>(string text, ref T result);
internal delegate string DateFormat(ref DateTime date);

internal static class StateBox119
{
    internal static readonly Func<Assembly, string> Item7 = a => a.Location;
    internal static readonly Func<string, string> Item3 = Path.GetDirectoryName;
    internal static readonly Func<string, string> Item4 = Path.GetFullPath;
    internal static readonly Func<object, string> Item5 = o => o.ToString();
    internal static readonly Func<XmlElement, string> Item6 = e => e.InnerText;
    internal static string Invoke<T>(T a, Func<T, string> f) => f(a);
}

internal static class StateBox087
{
    internal static readonly Func<Assembly> Item1 = () => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
    internal static Assembly Invoke(Func<Assembly> f) => f();
}

internal static class ErrorTextHelper
{
    internal static readonly Func<string, string> Instance = Path.GetFullPath;
    internal static string Invoke(string a, Func<string, string> f) => f(a);
}

internal static class ArgumentsProvider
{
    internal static readonly Func<string[]> Instance = Environment.GetCommandLineArgs;
    internal static string[] Invoke(Func<string[]> f) => f();
}

internal static class PathResolver
{
    internal static readonly Func<Assembly, string> Instance = a => AppContext.BaseDirectory;
    internal static string Invoke(Assembly a, Func<Assembly, string> f) => f(a);
}

internal static class StringPairAction
{
    internal static readonly Action<string, string> Instance = File.WriteAllText;
    internal static void Invoke(string a, string b, Action<string, string> f) => f(a, b);
}

internal static class StreamByteWriter
{
    internal static readonly Action<Stream, byte> Instance = (s, b) => s.WriteByte(b);
    internal static void Invoke(Stream s, byte b, Action<Stream, byte> f) => f(s, b);
}

internal static class SingletonHolder120
{
    internal static readonly Action<IDisposable> Instance2 = d => d.Dispose();
    internal static readonly Action<IDisposable> Instance3 = d => d.Dispose();
    internal static readonly Action<System.Threading.Tasks.Task> Instance15 = t => t.Start();
    internal static readonly Action<FileSystemWatcher> WatcherRelease = w => { w.EnableRaisingEvents = false; w.Dispose(); };
    internal static void Invoke(IDisposable d, Action<IDisposable> f) => f(d);
    internal static void Invoke(System.Threading.Tasks.Task t, Action<System.Threading.Tasks.Task> f) => f(t);
    internal static void Invoke(FileSystemWatcher w, Action<FileSystemWatcher> f) => f(w);
}

internal static class FileRemover
{
    internal static readonly Action<string> Item1 = File.Delete;
    internal static readonly Action<string> Item2 = p => { if (File.Exists(p)) File.Delete(p); };
    internal static void Invoke(string p, Action<string> f) => f(p);
}

internal static class StateBox030
{
    internal static readonly Func<string, string, string> Item1 = string.Concat;
    internal static readonly Func<string, string, string> Item2 = Path.Combine;
    internal static string Invoke(string a, string b, Func<string, string, string> f) => f(a, b);
}

internal static class SingletonHolder055
{
    internal static readonly Func<string, string, bool> Instance1 = string.Equals;
    internal static bool Invoke(string a, string b, Func<string, string, bool> f) => f(a, b);
}

internal static class StateBox095
{
    internal static readonly Action<string, string> Item1 = File.Copy;
    internal static readonly Action<string, string> Item2 = CopyFolder;
    internal static void Invoke(string a, string b, Action<string, string> f) => f(a, b);

    static void CopyFolder(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (var dir in Directory.GetDirectories(from))
            CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
    }
}

internal static class StateBox065
{
    internal static readonly Func<string, FileStream> Item1 = File.Create;
    internal static FileStream Invoke(string a, Func<string, FileStream> f) => f(a);
}

internal static class SingletonHolder118
{
    internal static readonly Action<XmlDocument, string> Instance2 = (d, p) => d.Load(p);
    internal static readonly Action<XmlNode, string> Instance3 = (n, s) => n.InnerText = s;
    internal static readonly Action<XmlDocument, string> Instance4 = (d, p) => d.Save(p);
    internal static readonly Action<FileSystemWatcher, string> Instance6 = (w, filter) => w.Filter = filter;
    internal static void Invoke(FileSystemWatcher w, string s, Action<FileSystemWatcher, string> f) => f(w, s);
    internal static void Invoke(XmlDocument d, string s, Action<XmlDocument, string> f) => f(d, s);
    internal static void Invoke(XmlNode n, string s, Action<XmlNode, string> f) => f(n, s);
}

internal static class XmlNodeEditor
{
    internal static readonly Func<XmlNode, XmlNode, XmlNode> Instance = (p, c) => p.AppendChild(c);
    internal static readonly Func<XmlNode, XmlNode, XmlNode> Item1 = (p, c) => p.AppendChild(c);
    internal static XmlNode Invoke(XmlNode p, XmlNode c, Func<XmlNode, XmlNode, XmlNode> f) => f(p, c);
}

internal static class XmlNodeFactory
{
    internal static readonly Func<XmlDocument, string, XmlElement> Item1 = (d, name) => d.CreateElement(name);
    internal static readonly Func<XmlNode, string, XmlNode> Item2 = (p, name) => p[name];
    internal static XmlElement Invoke(XmlDocument d, string name, Func<XmlDocument, string, XmlElement> f) => f(d, name);
    internal static XmlNode Invoke(XmlNode p, string name, Func<XmlNode, string, XmlNode> f) => f(p, name);
}

internal static class SingletonHolder054
{
    internal static readonly Func<XmlDocument, XmlElement> Instance = d => d.DocumentElement;
    internal static XmlElement Invoke(XmlDocument d, Func<XmlDocument, XmlElement> f) => f(d);
}

internal static class StateBox029
{
    internal static readonly Func<XmlElement, XmlAttributeCollection> Item1 = e => e.Attributes;
    internal static XmlAttributeCollection Invoke(XmlElement e, Func<XmlElement, XmlAttributeCollection> f) => f(e);
}

internal static class SingletonHolder053
{
    internal static readonly Func<XmlAttributeCollection, string, XmlNode> Instance = (a, name) => a.GetNamedItem(name);
    internal static XmlNode Invoke(XmlAttributeCollection a, string name, Func<XmlAttributeCollection, string, XmlNode> f) => f(a, name);
}

internal static class StateBox084
{
    internal static readonly Func<XmlDocument, string, XmlAttribute> Item1 = (d, name) => d.CreateAttribute(name);
    internal static XmlAttribute Invoke(XmlDocument d, string name, Func<XmlDocument, string, XmlAttribute> f) => f(d, name);
}

internal static class SingletonHolder008
{
    internal static readonly Func<XmlAttributeCollection, XmlAttribute, XmlAttribute> Instance = (a, at) => a.Append(at);
    internal static XmlAttribute Invoke(XmlAttributeCollection a, XmlAttribute at, Func<XmlAttributeCollection, XmlAttribute, XmlAttribute> f) => f(a, at);
}

internal static class ClockProvider
{
    internal static readonly Func<DateTime> Instance = () => DateTime.Now;
    internal static DateTime Invoke(Func<DateTime> f) => f();
}

internal static class SingletonHolder085
{
    internal static readonly DateFormat Instance1 = (ref DateTime d) => d.ToShortDateString();
    internal static readonly DateFormat Instance2 = (ref DateTime d) => d.ToLongTimeString();
    internal static string Invoke(ref DateTime d, DateFormat f) => f(ref d);
}

internal static class SingletonHolder042
{
    internal static readonly Func<string, string, string, string> Instance1 = string.Concat;
    internal static string Invoke(string a, string b, string c, Func<string, string, string, string> f) => f(a, b, c);
}

internal static partial class StateBox078
{
    internal static readonly Func<string, bool> Item1 = Directory.Exists;
    internal static readonly Func<string, bool> Item2 = File.Exists;
    internal static readonly Func<string, bool> Item3 = string.IsNullOrEmpty;
    internal static readonly Func<string, bool> Item4 = string.IsNullOrEmpty;
    internal static bool Invoke(string a, Func<string, bool> f) => f(a);
}

internal static class SingletonHolder121
{
    internal static readonly Func<string, string[], StringSplitOptions, string[]> Instance = (s, sep, o) => s.Split(sep, o);
    internal static string[] Invoke(string s, string[] sep, StringSplitOptions o, Func<string, string[], StringSplitOptions, string[]> f) => f(s, sep, o);
}

internal static class SingletonHolder110
{
    internal static readonly TryParser<double> Instance = (string s, ref double r) => double.TryParse(s, out r);
    internal static bool Invoke(string s, ref double r, TryParser<double> f) => f(s, ref r);
}

internal static class SingletonHolder091
{
    internal static readonly TryParser<int> Instance = (string s, ref int r) => int.TryParse(s, out r);
    internal static bool Invoke(string s, ref int r, TryParser<int> f) => f(s, ref r);
}

internal static class SingletonHolder115
{
    internal static readonly TryParser<bool> Instance = (string s, ref bool r) => bool.TryParse(s, out r);
    internal static bool Invoke(string s, ref bool r, TryParser<bool> f) => f(s, ref r);
}

/// <summary>Holds a WPF type; kept apart so that the other holders load without WPF.</summary>
internal static class PointParser
{
    internal static readonly Func<string, System.Windows.Point> Instance = System.Windows.Point.Parse;
    internal static System.Windows.Point Invoke(string s, Func<string, System.Windows.Point> f) => f(s);
}

internal static class StateBox033
{
    internal static readonly Func<string, string, bool> Item1 = (s, start) => s.StartsWith(start, StringComparison.OrdinalIgnoreCase);
    internal static readonly Func<string, string, bool> Item2 = (s, start) => s.StartsWith(start, StringComparison.OrdinalIgnoreCase);
    internal static bool Invoke(string a, string b, Func<string, string, bool> f) => f(a, b);
}

internal static class SingletonHolder066
{
    internal static readonly Func<string, string, string, string> Instance1 = (s, a, b) => s.Replace(a, b);
    internal static string Invoke(string s, string a, string b, Func<string, string, string, string> f) => f(s, a, b);
}

internal static class StateBox110
{
    internal static readonly Func<string, string, bool, int> Item1 = string.Compare;
    internal static int Invoke(string a, string b, bool ignoreCase, Func<string, string, bool, int> f) => f(a, b, ignoreCase);
}

internal static class XmlReaderLoader
{
    internal static readonly Action<XmlDocument, TextReader> Item1 = (d, r) => d.Load(r);
    internal static void Invoke(XmlDocument d, TextReader r, Action<XmlDocument, TextReader> f) => f(d, r);
}

internal static class StateBox002
{
    internal static readonly Func<XmlDocument, XmlElement> Item1 = d => d.DocumentElement;
    internal static XmlElement Invoke(XmlDocument d, Func<XmlDocument, XmlElement> f) => f(d);
}

internal static class StateBox111
{
    internal static readonly Func<XmlElement, string, XmlNodeList> Item1 = (e, name) => e.GetElementsByTagName(name);
    internal static XmlNodeList Invoke(XmlElement e, string name, Func<XmlElement, string, XmlNodeList> f) => f(e, name);
}

internal static class StateBox054
{
    internal static readonly Func<XmlNodeList, System.Collections.IEnumerator> Item1 = l => l.GetEnumerator();
    internal static System.Collections.IEnumerator Invoke(XmlNodeList l, Func<XmlNodeList, System.Collections.IEnumerator> f) => f(l);
}

internal static class StateBox077
{
    internal static readonly Func<System.Collections.IEnumerator, bool> Item4 = e => e.MoveNext();
    internal static bool Invoke(System.Collections.IEnumerator e, Func<System.Collections.IEnumerator, bool> f) => f(e);
}

internal static class FileDialogReader
{
    internal static readonly Func<FileSystemWatcher, string> WatcherPath = w => w.Path;
    internal static readonly Func<FileSystemEventArgs, string> EventPath = e => e.FullPath;
    internal static string Invoke(FileSystemWatcher w, Func<FileSystemWatcher, string> f) => f(w);
    internal static string Invoke(FileSystemEventArgs e, Func<FileSystemEventArgs, string> f) => f(e);
}

internal static class StateBox040
{
    /// <summary>The program's own settings folder, whose changes a watcher ignores.</summary>
    internal static readonly Func<string> Item3 = () => SettingsStore.AppSettings.ConfigDir ?? "\0";
    internal static string Invoke(Func<string> f) => f();
}

internal static class WatcherEventBinder
{
    internal static readonly Action<FileSystemWatcher, FileSystemEventHandler> Item1 = (w, h) => { w.Changed += h; w.Created += h; w.Deleted += h; };
    internal static readonly Action<FileSystemWatcher, FileSystemEventHandler> Item2 = (w, h) => w.Renamed += (s, e) => h(s, e);
    internal static void Invoke(FileSystemWatcher w, FileSystemEventHandler h, Action<FileSystemWatcher, FileSystemEventHandler> f) => f(w, h);
}

internal static class NotifyFilterSetter
{
    internal static readonly Action<FileSystemWatcher, NotifyFilters> Item1 = (w, n) => w.NotifyFilter = n;
    internal static void Invoke(FileSystemWatcher w, NotifyFilters n, Action<FileSystemWatcher, NotifyFilters> f) => f(w, n);
}

internal static class EnabledSetter
{
    internal static readonly Action<FileSystemWatcher, bool> Item1 = (w, b) => w.IncludeSubdirectories = b;
    internal static readonly Action<FileSystemWatcher, bool> Item2 = (w, b) => w.EnableRaisingEvents = b;
    internal static void Invoke(FileSystemWatcher w, bool b, Action<FileSystemWatcher, bool> f) => f(w, b);
}

internal static class SingletonHolder030
{
    internal static readonly Func<Action, System.Threading.Tasks.Task> Instance = a => new System.Threading.Tasks.Task(a);
    internal static System.Threading.Tasks.Task Invoke(Action a, Func<Action, System.Threading.Tasks.Task> f) => f(a);
}

internal static class SingletonHolder092
{
    internal static readonly Action<System.Threading.SynchronizationContext, System.Threading.SendOrPostCallback, object> Instance1 = (c, cb, st) => c.Post(cb, st);
    internal static readonly Action<System.Threading.SynchronizationContext, System.Threading.SendOrPostCallback, object> Instance2 = (c, cb, st) => c.Send(cb, st);
    internal static void Invoke(System.Threading.SynchronizationContext c, System.Threading.SendOrPostCallback cb, object st, Action<System.Threading.SynchronizationContext, System.Threading.SendOrPostCallback, object> f) => f(c, cb, st);
}

internal static class DelayRunner
{
    internal static readonly Action<int> Item1 = System.Threading.Thread.Sleep;
    internal static void Invoke(int ms, Action<int> f) => f(ms);
}
