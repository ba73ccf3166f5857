/*
 * Checks the Base loaders and the files they keep. A folder or a set of files added through
 * FolderLoader or FileLoader ends up in a history XML and in a favourite .inpx, and InpXml saves
 * and reloads its header and its lines. One test runs this assembly as a separate process, whose
 * Main prints a book's index line. Fb2 and Write put the files under fresh temp folders and create
 * parent directories first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Base;
using Xunit;

public class HistoryTests
{
    /// <summary>
    /// A minimal FB2 with single-quoted attributes and no XML declaration; only the title varies.
    /// </summary>
    static string Fb2(string path, string title) =>
        Write(path, "<FictionBook xmlns='http://www.gribuser.ru/xml/fictionbook/2.0'><description><title-info><genre>sf</genre>" +
            "<author><first-name>Ivan</first-name><last-name>Petrov</last-name></author><book-title>" + title +
            "</book-title><sequence name='S' number='2'/></title-info></description></FictionBook>");

    static string Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void LoadersAddBooksToHistoryAndFavourite()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var books = Path.Combine(dir, "books");
        var x = Fb2(Path.Combine(books, "sub", "x.fb2"), "X");
        var y = Write(Path.Combine(books, "y.txt"), "y");
        string historyFile = Path.Combine(dir, "history.xml");
        // x lies under sub and y at the top with a .txt name; adding the books folder counts both
        // and selects x first.
        var info = new FolderLoader(historyFile, null, false).Add(books);
        Assert.Equal((books, x, 2), (info.inidir, info.firstSelected.FullFileName, info.count));
        Assert.Equal(new[] { x, y }, new History(historyFile).Items.Select(i => i.filePath));

        string favFile = Path.Combine(dir, "fav.inpx");
        // A newly created InpXml is saved first, so the favourite file exists before the loaders
        // add to it.
        new InpXml(favFile, true).Save();
        new FileLoader(favFile, null, false).Add(y, x);
        // Adding y a second time does not repeat it, so the favourite still holds y and then X.
        new FileLoader(favFile, null, false).Add(y);
        var fav = new InpXml(favFile, false);
        Assert.Equal(new[] { "y", "X" }, fav.lines.Select(l => RecordBase.DescToString(l, desc.title)));
        Assert.False(fav.IsFolder);
    }

    /// <summary>The test assembly's entry point: the index line of the book named, read in a process of its own.</summary>
    public static void Main(string[] args)
    {
        // UTF-8 output matches the StandardOutputEncoding of the parent, so non-Latin titles cross
        // the pipe intact.
        Console.OutputEncoding = Encoding.UTF8;
        Console.Write(BaseLoader.BookLine(new FileRec(args[0])));
    }

    [Fact]
    public void Windows1251BookDescribedInAFreshRun()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "w.fb2");
        // The book is stored in code page 1251 with a matching declaration; the code-pages
        // provider is used here only to produce the bytes.
        File.WriteAllBytes(path, CodePagesEncodingProvider.Instance.GetEncoding(1251).GetBytes("<?xml version='1.0' encoding='windows-1251'?>" +
            "<FictionBook xmlns='http://www.gribuser.ru/xml/fictionbook/2.0'><description><title-info><book-title>Война и мир</book-title></title-info></description></FictionBook>"));
        // dotnet exec runs this assembly's Main with the path in a new process, so the book is
        // read without anything this process has set up.
        var run = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { "exec", typeof(HistoryTests).Assembly.Location, path }, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 });
        string line = run.StandardOutput.ReadToEnd();
        run.WaitForExit();
        Assert.Equal("Война и мир", RecordBase.DescToString(line, desc.title));
    }

    [Fact]
    public void FavouriteSavedAndReloadedWithItsBooks()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "f.inpx");
        // Available is false while the file does not exist yet.
        Assert.False(new InpXml(file, false).Available);
        var fav = new InpXml(file, true) { name = "Fav", ID = "f", Type = ".inpx", insert = true };
        // A line with title T, the name in the sixth field and the folder in the last, so its key
        // is the folder, a backslash and the name plus .fb2.
        string line(string folder, string name) => "\u0004\u0004T\u0004\u0004\u0004" + name + "\u0004\u0004\u0004\u0004fb2\u0004\u0004\u0004\u0004\u0004" + folder;
        fav.Addfile(new List<string> { line("a.zip", "1"), line("a.zip", "2") }, false, -1);
        fav.AppendEntry(new List<string> { line("b.zip", "1"), line("a.zip", "2") }, false, 0);
        // AppendEntry at position 0 adds b.zip\1 and a repeated a.zip\2, and removing a.zip\1.fb2
        // leaves two books.
        fav.removeKeys(new List<string> { "a.zip\\1.fb2" });
        fav.Save();

        fav = new InpXml(file, false);
        // The header fields and the book count come back from the file; b.zip's book comes first
        // because it was inserted at position 0.
        Assert.Equal(("Fav", "f", true, 2), (fav.name, fav.id, fav.insert, fav.books));
        Assert.Equal(new[] { "b.zip\\1.fb2", "a.zip\\2.fb2" }, fav.lines.Select(InpXml.fullKey));
    }
}
