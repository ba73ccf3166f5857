/*
 * Tests config and History from the Readers assembly. Config is exercised through reflection on a
 * copy of the assembly loaded into its own load context from a temporary exe folder, with
 * IsRuntimeMode set before init. The config test checks the folder and files that init creates,
 * nested keys and name coding. The History test adds books through FolderLoader, reorders and
 * removes items, saves, and then reloads from the same file to check the result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using System.Xml.Linq;
using Base;
using Xunit;

public class ReadersTests
{
    [Fact]
    public void ConfigBuildsItsFoldersAndNestsItsKeys()
    {
        // init takes the folder of its own assembly: a copy in a temporary folder is loaded.
        var dir = Path.Combine(Directory.CreateTempSubdirectory().FullName, "exe");
        Directory.CreateDirectory(dir);
        File.Copy(typeof(Readers.config).Assembly.Location, Path.Combine(dir, "Readers.dll"));
        // A separate load context keeps the copy's static fields apart from the Readers assembly
        // the test project references.
        var t = new AssemblyLoadContext("readers").LoadFromAssemblyPath(Path.Combine(dir, "Readers.dll")).GetType("Readers.config");
        // Invokes a public static member of config by name, with no target instance.
        object call(string name, params object[] a) => t.GetMethod(name).Invoke(null, a);
        t.GetField("IsRuntimeMode").SetValue(null, true);
        call("init");

        string cfg = dir + @"\config\readers";
        Assert.True(Directory.Exists(cfg));
        Assert.Equal((cfg + @"\history.xml", "<readers />"), (t.GetField("historyFile").GetValue(null), File.ReadAllText(cfg + @"\readers.ini")));
        // The backslash-separated key becomes nested elements, and 120.0 is written as 120.
        call("SetData", @"columns\c1\width", 120.0);
        call("SetData", "selected", 3);
        Assert.Equal("<config><columns><c1><width>120</width></c1></columns><selected>3</selected></config>", XElement.Load(cfg + @"\config.ini").ToString(SaveOptions.DisableFormatting));
        // a file that begins with an XML declaration, as an editor saves it
        File.WriteAllText(cfg + @"\config.ini", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + File.ReadAllText(cfg + @"\config.ini"));
        Assert.Equal("3", call("GetString", "selected"));
        // The exe folder prefix is coded as "?", so dir plus "\x" becomes "?x", and decoding
        // restores it.
        Assert.Equal("?x", call("CodeFullName", dir + @"\x"));
        Assert.Equal(dir + @"\x", call("DecodeFullName", "?x"));
    }

    [Fact]
    public void HistoryModeAddsMovesAndRemovesBooks()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        string file = Path.Combine(dir, "history.xml"), books = Path.Combine(dir, "books");
        Directory.CreateDirectory(books);
        foreach (var n in new[] { "a", "b", "c" })
            File.WriteAllText(Path.Combine(books, n + ".txt"), n);
        // the constructor, then loadClick once the folder is chosen
        var h = new History(file);
        h.SortSave(h.Items.ToList());
        var info = new FolderLoader(file, null, false).Add(books);
        h.loadItems();
        h.Verify();
        Assert.Equal("a", h.getItem(info.firstSelected?.FullFileName).Header);
        // upClick on "c", removeClick on "a", then Close
        h.Items = new ObservableCollection<HistoryItem>(h.Items.ToList());
        // The item order goes from a, b, c to a, c, b. After "a" is removed, c and b are left,
        // which is what the reload below expects.
        h.Items.Move(2, 1);
        h.removeItems(new object[] { h.Items[0] }, false);
        // Set before Verify and SortSave, as happens when the program closes.
        h.CloseProgramm = true;
        h.Verify();
        h.SortSave(h.Items.ToList());

        h = new History(file);
        Assert.Equal(new[] { "c", "b" }, h.Items.Select(i => i.Header));
        // openArgs with a missing file, then removeAllClick
        Assert.Null(h.getItem(Path.Combine(dir, "none.txt")));
        Assert.NotNull(h.LastError);
        // With true, every item is removed, and a fresh History on the same file is expected to be
        // empty.
        h.removeItems(h.Items.ToArray(), true);
        Assert.Empty(new History(file).Items);
    }
}
