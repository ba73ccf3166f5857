/*
 * Drives the LightLib MainModel through the process-wide MessageRouter, as the markers and source
 * view do. Each test writes an INPX of four books in two .inp files to its own temp folder, loads
 * it as a SourceData by message, and asks for tabs back as LibCollection replies. The test
 * registers itself as a router listener, logging every message and answering filterData requests
 * with selectedFilter, so it can check what the model announced and hand it a filter. Dispose
 * unregisters the test and the model and deletes the folder, because the router outlives every
 * test instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using LightLib;
using MessageBus;
using Xunit;

// The router is one for the process: these tests run alone, after the others.
[CollectionDefinition("router", DisableParallelization = true)]
public class RouterCollection { }

// 002_LightLib (issue 11): the library model, driven through the router as the markers and the source view drive it.
[Collection("router")]
public class ModelTests : IDisposable, ILinker
{
    const char S = '\u0004';
    /// <summary>
    /// The file name goes in both the sixth and the eighth field, and every line ends with a
    /// trailing separator.
    /// </summary>
    static string Line(string author, string genre, string title, string seria, string num, string file, string lang) =>
        string.Join(S, author, genre, title, seria, num, file, "100", file, "0", "fb2", "2020-01-01", lang, "", "") + S;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and INPX.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory().FullName;
    readonly string inpx;
    readonly MainModel model;
    readonly List<Message> seen = new List<Message>();
    /// <summary>
    /// The filter answered to the model's filterData Request; it stays null unless a test sets it.
    /// </summary>
    FilterData selectedFilter;

    public ModelTests()
    {
        inpx = Path.Combine(dir, "lib.inpx");
        WriteInpx(0);
        model = new MainModel();
        MessageRouter.Register(this);
    }

    /// <summary>
    /// Both listeners are removed so the shared router does not deliver to a disposed test or its
    /// model in the next test.
    /// </summary>
    public void Dispose()
    {
        MessageRouter.Unregister(this);
        MessageRouter.Unregister(model);
        Directory.Delete(dir, true);
    }

    public void MsgListener(Message msg)
    {
        seen.Add(msg);
        // Only filterData requests get an answer; every other message is only logged.
        if (msg.action == actType.Request && msg.data == dataType.filterData) msg.result = selectedFilter;
    }

    /// <summary>
    /// Recreates the INPX from scratch: two Tolstoy books in a.inp plus extra copies of
    /// Resurrection, and two Holmes books in b.inp, one with a second author.
    /// </summary>
    void WriteInpx(int extra)
    {
        File.Delete(inpx);
        using var zip = ZipFile.Open(inpx, ZipArchiveMode.Create);
        using (var w = new StreamWriter(zip.CreateEntry("a.inp").Open()))
        {
            w.WriteLine(Line("Tolstoy,Leo,:", "prose_classic:", "War and Peace", "", "", "101", "ru"));
            w.WriteLine(Line("Tolstoy,Leo,:", "prose_classic:", "Anna Karenina", "Novels", "1", "102", "ru"));
            for (int i = 0; i < extra; i++) w.WriteLine(Line("Tolstoy,Leo,:", "prose_classic:", "Resurrection", "", "", "105", "ru"));
        }
        using (var w = new StreamWriter(zip.CreateEntry("b.inp").Open()))
        {
            w.WriteLine(Line("Doyle,Arthur,Conan:", "det_classic:", "A Study in Scarlet", "Holmes", "1", "103", "en"));
            w.WriteLine(Line("Doyle,Arthur,Conan:Bell,Joseph,:", "det_classic:", "The Sign of Four", "Holmes", "2", "104", "en"));
        }
    }

    // The program's SourceData and FilterData read their settings from a section of the user's config.
    static XmlElement Section(string xml)
    {
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }

    SourceData LoadSource(bool canFilter = false)
    {
        var source = new SourceData { section = Section($"<d><caption>lib</caption><insert>{inpx}</insert></d>") };
        // canFilter goes as the message's extra parameter; with true the load takes up
        // selectedFilter, as ALanguageFilterKeepsItsBooksUntilDropped relies on.
        MessageRouter.SendMessage(actType.load, dataType.sourceData, source, canFilter);
        return source;
    }

    /// <summary>
    /// A load message for the LibCollection of the given grouping; the reply is the tab itself.
    /// </summary>
    static LibCollection Tab(dataType type) => (LibCollection)MessageRouter.SendMessage(actType.load, dataType.LibCollection, type);

    /// <summary>
    /// Maps each item's caption to its book count; ToDictionary throws on a repeated caption.
    /// </summary>
    static Dictionary<string, int> Counts(LibCollection lib) => lib.itemsList.ToDictionary(i => i.Caption, i => i.Books);

    [Fact]
    public void LoadingASourceShowsItAndEachTabGroupsItsBooks()
    {
        var source = LoadSource();
        // The model's init is announced twice, first with true and then with false.
        Assert.Equal(new[] { true, false }, seen.Where(m => m.action == actType.init && m.data == dataType.Model).Select(m => (bool)m.param));
        Assert.Same(source, seen.Last(m => m.action == actType.ShowViewer).param);
        Assert.Same(source, MessageRouter.SendMessage(actType.Request, dataType.currentData));
        Assert.Equal(false, MessageRouter.SendMessage(actType.Request, dataType.IsBusy));
        Assert.Equal(true, MessageRouter.SendMessage(actType.Request, dataType.Model));

        Assert.Equal(4, Tab(dataType.list).itemsList.Single().Books);
        // Bell, co-author of one Holmes book, gets his own author item, so the author counts add
        // up to five for four books.
        Assert.Equal(new Dictionary<string, int> { ["Bell Joseph"] = 1, ["Doyle Arthur Conan"] = 2, ["Tolstoy Leo"] = 2 }, Counts(Tab(dataType.author)));
        // Only books with a series appear, so War and Peace adds nothing here.
        Assert.Equal(new Dictionary<string, int> { ["Holmes"] = 2, ["Novels"] = 1 }, Counts(Tab(dataType.seria)));
        Assert.Equal(new Dictionary<string, int> { ["ru"] = 2, ["en"] = 2 }, Counts(Tab(dataType.language)));
        // Catalog items are named after the .inp files with .zip in place of .inp.
        Assert.Equal(new Dictionary<string, int> { ["a.zip"] = 2, ["b.zip"] = 2 }, Counts(Tab(dataType.catalog)));
        var genres = Tab(dataType.genre).groupList.SelectMany(g => g.baseList).Where(i => i.Books > 0);
        Assert.Equal(new[] { 2, 2 }, genres.Select(i => i.Books));
        // Each record's catalog is the folder that holds the INPX.
        Assert.All(Tab(dataType.list).itemsList[0].Records.recordList, r => Assert.Equal(dir, r.catalog));

        MessageRouter.SendMessage(actType.unload, dataType.sourceData);
        Assert.Null(seen.Last(m => m.action == actType.ShowViewer).param);
        Assert.Null(MessageRouter.SendMessage(actType.Request, dataType.currentData));
    }

    [Fact]
    public void SearchFindsTitlesAndAnAuthorGetsItsBooks()
    {
        LoadSource();
        // A search tab built from the words study scarlet matches only the one title.
        var found = (LibCollection)MessageRouter.SendMessage(actType.load, dataType.LibCollection, dataType.search, "study scarlet");
        Assert.Equal("A Study in Scarlet", found.itemsList.Single().Key);

        var doyle = Tab(dataType.author).itemsList.Single(i => i.Caption == "Doyle Arthur Conan");
        // Loading an author item fills its Authors tree, and unloading it sets Authors back to
        // null.
        MessageRouter.SendMessage(actType.load, dataType.LibItem, doyle);
        Assert.Equal(new[] { "A Study in Scarlet", "The Sign of Four" }, doyle.Authors.booksOrderList.Select(b => b.Header));
        MessageRouter.SendMessage(actType.unload, dataType.LibItem, doyle);
        Assert.Null(doyle.Authors);
    }

    [Fact]
    public void ALanguageFilterKeepsItsBooksUntilDropped()
    {
        // With this filter's lang value only the en books remain in the language tab.
        selectedFilter = new FilterData { section = Section("<d><lang>JCen</lang><genre>#NULL</genre></d>") };
        var source = LoadSource(canFilter: true);
        Assert.Same(source, selectedFilter.parentSourceData);
        Assert.Equal(new[] { "en" }, Counts(Tab(dataType.language)).Keys);

        // Unloading the filter restores all four books, and loading it again brings back two.
        MessageRouter.SendMessage(actType.unload, dataType.filterData);
        Assert.Equal(4, Tab(dataType.list).itemsList[0].Books);
        MessageRouter.SendMessage(actType.load, dataType.filterData, selectedFilter);
        Assert.Equal(2, Tab(dataType.list).itemsList[0].Books);
    }

    // FavoriteData's constructors build its menu command, a WPF type; the test attaches the file as they do.
    FavoriteData Open(bool create)
    {
        // Creates a FavoriteData without running any constructor, so only xml is set; create true
        // starts a new file, false reads the saved one.
        var f = (FavoriteData)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(FavoriteData));
        f.xml = new Base.InpXml(Path.Combine(dir, "fav.inpx"), create);
        return f;
    }

    [Fact]
    public void AFavouriteKeepsItsBooksInItsFileAndReadsThemBesideTheSourcesInpx()
    {
        var source = LoadSource();
        var fav = Open(true);
        var books = Tab(dataType.list).itemsList[0].Records.recordList.Where(r => r.Language == "en").ToList();
        // The English books' index lines are written into the favourite's file.
        fav.xml.Addfile(books.Select(r => r.getInp()).ToList(), false, -1);
        fav.Save();
        MessageRouter.SendMessage(actType.load, dataType.favoriteData, fav, false);
        Assert.Same(source, fav.parentSourceData);
        Assert.Same(fav, MessageRouter.SendMessage(actType.Request, dataType.currentData));
        // The source is an INPX alone: its books lie beside it, as the library's own loading has them.
        Assert.Equal(new[] { dir, dir }, Tab(dataType.list).itemsList[0].Records.recordList.Select(r => r.catalog));

        // A book removed from the favourite: a quiet rebuild, with no progress panel.
        fav.RemoveRecordContent(books.Take(1).ToList());
        // IsSilentInit makes the rebuild quiet, so no init or ShowViewer message is expected.
        fav.IsSilentInit = true;
        seen.Clear();
        MessageRouter.SendMessage(actType.load, dataType.FavBooksDeleted, fav);
        Assert.Single(Tab(dataType.list).itemsList[0].Records.recordList);
        Assert.DoesNotContain(seen, m => m.action == actType.init || m.action == actType.ShowViewer);
        // The next start reads the favourite from its file, as the user left it.
        MessageRouter.SendMessage(actType.load, dataType.favoriteData, Open(false), false);
        // Only the second English book is left after the reload from the file.
        Assert.Equal(books[1].Title, Tab(dataType.list).itemsList[0].Records.recordList.Single().Title);
    }

    [Fact]
    public void ACatalogFolderWithoutIndexGivesItsFilesAndArchiveEntries()
    {
        var lib = Directory.CreateDirectory(Path.Combine(dir, "books")).FullName;
        File.WriteAllText(Path.Combine(lib, "b1.fb2"), "<FictionBook><description><title-info><author><first-name>Leo</first-name><last-name>Tolstoy</last-name></author>" +
            "<book-title>Childhood</book-title></title-info></description></FictionBook>");
        using (var zip = ZipFile.Open(Path.Combine(lib, "arc.zip"), ZipArchiveMode.Create))
            zip.CreateEntry("Packed Book.fb2");
        var source = new SourceData { section = Section($"<d><caption>folder</caption><catalog>{lib}</catalog></d>") };
        MessageRouter.SendMessage(actType.load, dataType.sourceData, source, false);
        var books = Tab(dataType.list).itemsList[0].Records.recordList;
        Assert.Equal(new[] { "Childhood", "Packed Book" }, books.Select(r => r.Title).OrderBy(t => t));
        // Only the parsed b1.fb2 gives an author; the empty archive entry adds none.
        Assert.Equal(new[] { "Tolstoy Leo" }, Counts(Tab(dataType.author)).Keys);
        // A loose file's key is its name relative to the catalogue folder.
        Assert.Equal("b1.fb2", books.Single(r => r.Title == "Childhood").fullKey);
        // Only the archive makes a catalog item; the loose book makes none.
        Assert.Equal(new[] { "arc.zip" }, Counts(Tab(dataType.catalog)).Keys);
        Assert.All(books, r => Assert.Equal(lib, r.catalog));
    }

    [Fact]
    public void AOneBookZipHandedOverIsFoundByItsKeyAndReadByIt()
    {
        var zip = Path.Combine(dir, "packed.zip");
        using (var z = ZipFile.Open(zip, ZipArchiveMode.Create))
        using (var w = new StreamWriter(z.CreateEntry("Gogol Nose.fb2").Open()))
            w.Write("<FictionBook><description><title-info><book-title>The Nose</book-title></title-info></description></FictionBook>");
        // Handed over as a relative path: sys.CombinePath would drop a Linux path's leading '/'.
        var arg = Path.GetRelativePath(Environment.CurrentDirectory, zip);
        // OpenFileArgs: the favourite takes the file's line (BaseMarker._Loadcatalog) and opens its record's key.
        var fav = Open(true);
        // BookLine describes the one-book zip, and its line becomes the favourite's only entry.
        fav.xml.AppendEntry(new List<string> { Base.BaseLoader.BookLine(new Base.FileRec(arg)) }, false, -1);
        fav.Save();
        MessageRouter.SendMessage(actType.load, dataType.favoriteData, fav, false);
        var all = Tab(dataType.list).itemsList[0];
        MessageRouter.SendMessage(actType.load, dataType.LibItem, all);
        var key = new LightLib.Record(fav.xml.lines[0]).fullKey;
        // The key is the relative zip path, a backslash and the entry name.
        Assert.Equal(arg + "\\Gogol Nose.fb2", key);
        // FindByKey searches the author tree that the LibItem load just built.
        var book = (BookItem)all.Authors.FindByKey(key);
        Assert.Contains("The Nose", new StreamReader(book.bookRecord.getFileRec(false).bookStream).ReadToEnd());
    }

    [Fact]
    public void TheSameSourceIsReadAgainOnlyWhenModified()
    {
        var source = LoadSource();
        WriteInpx(1);
        // Reloading the same source without IsModified keeps the old count of four, although the
        // file now holds five books.
        MessageRouter.SendMessage(actType.load, dataType.sourceData, source, false);
        Assert.Equal(4, Tab(dataType.list).itemsList[0].Books);
        source.IsModified = true;
        MessageRouter.SendMessage(actType.load, dataType.sourceData, source, false);
        // With IsModified set the INPX is read again, and the load clears the flag.
        Assert.Equal(5, Tab(dataType.list).itemsList[0].Books);
        Assert.False(source.IsModified);
    }
}
