using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Base;
using LightLib;
using MessageBus;
using SettingsStore;
using Xunit;
using Record = LightLib.Record;

// 002_LightLib: the message router, the settings store, the catalog search, the author tree, the history's books,
// the text converter, sources and filters.
public class LightLibTests
{
    static Record Rec(string title, string seria = "", string num = "", int dup = 0) =>
        new Record(string.Join("\u0004", "Tolstoy,Leo:", "", title, seria, num, title, "1", "1", "0", "fb2")) { IsDuplicate = dup };

    internal class Listener : ILinker
    {
        public List<Message> seen = new List<Message>();
        public object answer;
        public void MsgListener(Message msg)
        {
            seen.Add(msg);
            if (msg.action == actType.Request && answer != null) { msg.result = answer; msg.Handled = true; }
        }
    }

    [Fact]
    public void RouterDeliversInOrderStopsOnHandledAndVetoesReaderMode()
    {
        var first = new Listener { answer = false };
        var second = new Listener();
        MessageRouter.Register(first);
        MessageRouter.Register(second);
        MessageRouter.Register(first);
        try
        {
            MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode);
            Assert.Single(first.seen);
            Assert.Single(second.seen);
            // A Request answered by the first listener stops there; a false answer vetoes ReaderMode.
            Assert.Equal(false, MessageRouter.SendMessage(actType.Modes, dataType.ReaderMode));
            Assert.Equal(actType.Request, first.seen.Last().action);
            Assert.Single(second.seen);
        }
        finally
        {
            MessageRouter.Unregister(first);
            MessageRouter.Unregister(second);
        }
    }

    [Fact]
    public void ARelayCommandWithoutPredicateCanRun()
    {
        var ran = 0;
        var cmd = new LightLib.RelayCommand(() => ran++);
        Assert.True(cmd.CanExecute(null));
        cmd.Execute(null);
        Assert.Equal(1, ran);
        Assert.False(new LightLib.RelayCommand(o => ran++, o => false).CanExecute(null));
    }

    [Fact]
    public void AnItemsStateIsSavedInTheConfigFileAndFoundAgain()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "<config/>");
        AppSettings.configFile = file;
        AppSettings.IsEnabled = true;
        try
        {
            // Item state keys are joined with Path.Combine: the chosen author is found again.
            var rc = new RecordCollection();
            rc.Add(Rec("War and Peace"));
            rc.Add(new Record(string.Join("\u0004", "Gogol,Nikolai:", "", "Nose")));
            var authors = new LibCollection(dataType.author, rc);
            AppSettings.SaveItemState(authors.itemsList[1], true);
            Assert.Equal(new[] { -1, 1 }, AppSettings.FindItemIndices(authors));
        }
        finally
        {
            AppSettings.IsEnabled = false;
            File.Delete(file);
        }
    }

    [Fact]
    public void ABooksDateIsItsPublishYearElseItsDate()
    {
        var line = string.Join("\u0004", "Tolstoy,Leo:", "", "T", "", "", "t", "1", "1", "0", "fb2", "2020-01-01", "", "", "", "", "", "Pub;City;1999;");
        Assert.Equal(new[] { "1999", "2020-01-01" },
            new[] { line, line.Replace("Pub;City;1999;", "") }.Select(l => new BookItem { bookRecord = new Record(l) }.Date));
    }

    [Fact]
    public void AHistoryItemsBookReopensTheSameEntry()
    {
        var history = new History(Path.Combine(Directory.CreateTempSubdirectory().FullName, "history.xml"));
        var line = string.Join("\u0004", "Tolstoy,Leo:", "", "T", "", "", "a", "1", "1", "0", "fb2");
        var loose = history.GetItem(new RecordBase { fullName = @"D:\Lib\a.fb2", bookLine = line }, true);
        var inZip = history.GetItem(new RecordBase { fullName = @"D:\Lib\b.zip\a.fb2", bookLine = line + "\u0004\u0004\u0004\u0004\u0004b.zip" }, true);
        // ReaderMode asks the history for the selected book's record.
        foreach (var item in new[] { loose, inZip })
            Assert.Same(item, history.GetItem(new BookItem(item).bookRecord.getRecordBase(), true));
        Assert.Equal(2, history.Items.Count);
    }

    [Fact]
    public void TheTextConverterWritesAnFb2BooksTitlePageContentsAndTextAndNothingForOtherFiles()
    {
        // The text converter (EmbeddedStreams.StreamPassthrough.ConvertTo) hands the book's stream to
        // Fb2TextExtractor; the converter itself is a LinkCommand, a WPF type, and does not load here.
        static string Text(string book) => new Fb2Text.Fb2TextExtractor(new MemoryStream(Encoding.UTF8.GetBytes(book))).GetExtractedText();
        var text = Text("<FictionBook xmlns='http://www.gribuser.ru/xml/fictionbook/2.0'><description><title-info><book-title>Tom &amp; Co</book-title>" +
            "<annotation><p>About</p></annotation></title-info></description><body><section><title><p>One</p></title><p>Hi <emphasis>there</emphasis></p>" +
            "<poem><stanza><v>Line a</v></stanza></poem></section></body></FictionBook>");
        Assert.Equal(new[] { "<div class=\"TITLE_PAGE\" />Tom &amp; Co", "<p>About", "<div class=\"PAGE_NEW\" id=\"table_of_contents\">", "One", "</div>", "<p>One", "<p>Hi there", "Line a" },
            text.Split('\n').Select(l => l.Trim()).Where(l => l != ""));
        // No text (the converter then gives no file and reports the book as not converted).
        Assert.Null(Text("not a book"));
    }

    [Fact]
    public void SearchFindsTheWordsInOrderEarliestMatchFirst()
    {
        var rc = new RecordCollection();
        rc.Add(Rec("Warlords of peace"));
        rc.Add(Rec("Peace and War"));
        rc.Add(Rec("War and Peace"));
        var found = new SearchResults.SearchCollection(rc, "war peace");
        Assert.Equal(new[] { "War and Peace", "Warlords of peace" }, found.itemsList.Select(i => (string)i.Key));
        // A tab built with no records finds nothing.
        var none = new LibCollection(dataType.author, null);
        none.Search("war");
        Assert.Empty(none.itemsList);
    }

    [Fact]
    public void AuthorTreeOrdersSeriesByNumberThenBooksThenCopies()
    {
        var rc = new RecordCollection();
        rc.Add(Rec("Copy", dup: 1));
        rc.Add(Rec("Alpha", "S", "2"));
        rc.Add(Rec("Loose"));
        rc.Add(Rec("Zeta", "S", "1"));
        var authors = new AuthorsCollection(rc);
        Assert.Equal(1, authors.AuthorsCount);
        Assert.Equal(new[] { "Zeta", "Alpha", "Loose", "Copy" }, authors.booksOrderList.Select(b => b.Header));

        // Shown collapsed, then the author and its series opened: the series' books are shown too.
        var author = authors.GetAuthorNodes().Single();
        author.ExpandCollapse(false);
        authors.authorItemsList = new System.Collections.ObjectModel.ObservableCollection<BaseItem>();
        author.startCollection(authors.authorItemsList);
        author.IsExpanded = true;
        author.childrenList[0].IsExpanded = true;
        Assert.Equal(new[] { "Zeta", "Alpha", "Loose" }, authors.authorItemsList.OfType<BookItem>().Select(b => b.Header));
        author.childrenList[0].IsExpanded = false;
        Assert.Equal(new[] { "Loose" }, authors.authorItemsList.OfType<BookItem>().Select(b => b.Header));
    }

    [Fact]
    public void StaticEntriesSortFirstAndEachPartByCaption()
    {
        var list = new List<BaseData> { new BaseData { Caption = "b", IsStatic = true }, new BaseData { Caption = "a", IsStatic = true }, new BaseData { Caption = "0" } };
        list.Sort(new Comparers.CaptionComparer());
        Assert.Equal(new[] { "a", "b", "0" }, list.Select(d => d.Caption));
    }

    // The source settings' catalogue entry (SettingItemCatalog) counts each folder's files, not its subfolders.
    [Fact]
    public void ACatalogueScanCountsTheFilesOfEachFolder()
    {
        var lib = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(lib, "sub", "deeper"));
        File.WriteAllText(Path.Combine(lib, "sub", "a.fb2"), "a");
        File.WriteAllText(Path.Combine(lib, "sub", "deeper", "b.fb2"), "b");
        var found = new List<(string, int)>();
        new ArchiveTraversal.ArchiveScanner(lib, lib, (path, count) => found.Add((path, count)));
        char sep = Path.DirectorySeparatorChar;
        Assert.Equal(new[] { (sep + "sub", 1), ($"{sep}sub{sep}deeper", 1) }, found);
    }

    // The source settings' index entry counts the lines of the index's .inp files; one it can't read counts none
    // and does not keep the entry busy: reading it again (a new caption) does not wait for ever.
    [Fact]
    public void AnIndexWithAnUnreadableInpIsReadAgain()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "lib.inpx");
        using (var zip = System.IO.Compression.ZipFile.Open(file, System.IO.Compression.ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("a.inp").Open()))
            w.Write("one\ntwo\n");
        // An unknown compression method, in the entry's header and in the archive's directory.
        var bytes = File.ReadAllBytes(file);
        bytes[8] = bytes[bytes.AsSpan().IndexOf("PK\u0001\u0002"u8) + 10] = 99;
        File.WriteAllBytes(file, bytes);
        var item = new SettingItemInpx(file);
        Assert.True(System.Threading.Tasks.Task.Run(() => item.Caption = file).Wait(5000));
        Directory.Delete(Path.GetDirectoryName(file), true);
    }

    // A section kept in a settings file and found again as the marker's loader walks it (after a restart).
    static XmlElement ReadBack(XmlElement section, string kind)
    {
        var file = Path.GetTempFileName();
        var doc = new XmlDocument();
        doc.AppendChild(doc.CreateElement("root")).AppendChild(doc.ImportNode(section, true));
        doc.Save(file);
        doc.Load(file);
        File.Delete(file);
        return (XmlElement)doc.DocumentElement.GetElementsByTagName(kind).Cast<XmlNode>().Single();
    }

    // Issue 18: the markers' new working copies hold what their setting screens write, in the section their
    // files hold. (The caption setter and CopyFrom also head the menu command, a WPF type: followed through the code.)
    [Fact]
    public void ANewSourcesWorkingCopyKeepsItsListsInTheSectionItsFileHolds()
    {
        var entry = new SourceData { IsSyncInpx = true };
        entry.OverrideList(new List<string> { "/books/lib.inpx" }, new List<string> { "/books/zips" });
        var read = new SourceData { section = ReadBack(entry.section, SourceData.SectionName) };
        Assert.Equal(new[] { "/books/lib.inpx" }, read.inpxList);
        Assert.Equal(new[] { "/books/zips" }, read.catalogList);
        Assert.True(read.IsSyncInpx);
    }

    [Fact]
    public void ANewFiltersWorkingCopyKeepsItsLanguagesAndGenresInTheSectionItsFileHolds()
    {
        var entry = new FilterData { Language = "JCen", Genre = "det_classic" };
        var read = new FilterData { section = ReadBack(entry.section, "section") };
        Assert.Equal(new[] { "JCen", "det_classic" }, new[] { read.Language, read.Genre });
    }
}
