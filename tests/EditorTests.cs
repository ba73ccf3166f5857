/*
 * Exercises the editor's library tree on a throwaway catalogue written to a temp folder. Catalogue
 * builds loose and zipped FB2 files, Load wraps them in a RootFolder whose listener is a fresh
 * Model, and LoadAndRead also parses every book. Each test then drives the tree as the model's
 * tasks would: syncInpx merges an index into the records in a chosen initMode, writeToInpx and
 * Save write the book and edit indexes back under the folder, and syncAnno and saveAnno carry
 * annotations through their own archive. Tests that reload call Load again on the same folder, so
 * what they assert afterwards is only what the archives on disk kept.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using Base;
using Editor;
using Xunit;
using Record = Editor.Record;

// The editor's jobs without its window: the tree (RootFolder) with Model as its listener, the
// records and the index archives, called as Model's tasks call them (the tasks themselves requery
// WPF commands when busy).
public class EditorTests
{
    /// <summary>
    /// Builds a minimal UTF-8 FB2 in which only the title varies; author, genre, sequence S number
    /// 2 and language are fixed, so every parsed book has the same author and series.
    /// </summary>
    static byte[] Fb2(string title) => Encoding.UTF8.GetBytes(
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><FictionBook xmlns=\"http://www.gribuser.ru/xml/fictionbook/2.0\"><description><title-info>" +
        "<genre>sf</genre><author><first-name>Ivan</first-name><last-name>Petrov</last-name></author><book-title>" + title +
        "</book-title><sequence name=\"S\" number=\"2\"/><lang>ru</lang></title-info></description><body><section><p>text</p></section></body></FictionBook>");

    // a.fb2 on disk, bad.fb2 that is no FB2, and lib.zip with b.fb2, c.fb2, sub/d.fb2 and sub/deep/e.fb2
    static string Catalogue()
    {
        // Each call gets a fresh temp folder, and the catalogue sits one level below it in cat, so
        // files such as lib.inpx or out.inpx can be put beside it without lying inside the scanned
        // folder.
        var dir = Path.Combine(Directory.CreateTempSubdirectory().FullName, "cat");
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "a.fb2"), Fb2("A"));
        // Plain text with an .fb2 name is listed as a record like the others but fails to parse,
        // giving the single error counted in EveryBookRead and the book with no index line in
        // IndexSavedAndReadBack.
        File.WriteAllText(Path.Combine(dir, "bad.fb2"), "not xml");
        // Each entry's title is its upper-cased entry name, so a parsed title tells which entry it
        // came from, e.g. sub/d.fb2 reads back as SUB/D.FB2.
        using (var zip = ZipFile.Open(Path.Combine(dir, "lib.zip"), ZipArchiveMode.Create))
            foreach (var name in new[] { "b.fb2", "c.fb2", "sub/d.fb2", "sub/deep/e.fb2" })
                using (var s = zip.CreateEntry(name).Open())
                    s.Write(Fb2(name.ToUpper()));
        return dir;
    }

    /// <summary>
    /// Builds the tree without parsing any book: a new Model owns the RootFolder, the folder
    /// reports to the model through ParentListener, and init scans the folder and its zips into
    /// records.
    /// </summary>
    static RootFolder Load(string dir)
    {
        var model = new Editor.Model();
        var root = model.Root = new RootFolder(null, dir, "all") { ParentListener = model.Listener };
        root.init();
        return root;
    }

    /// <summary>
    /// Load followed by initRecords(false), which parses each record's file and sets its status,
    /// fields and the error count.
    /// </summary>
    static RootFolder LoadAndRead(string dir)
    {
        var root = Load(dir);
        root.initRecords(false);
        return root;
    }

    /// <summary>
    /// The listener delegate's Target is the model whose Listener was assigned in Load.
    /// </summary>
    static Editor.Model Of(RootFolder root) => (Editor.Model)root.ParentListener.Target;

    /// <summary>
    /// Finds a record by bare file name; Single throws if the name is missing or repeated, so
    /// catalogue names stay unique across folders.
    /// </summary>
    static Record Rec(RootFolder root, string name) => root.RecordList.Single(r => r.FileName == name);

    /// <summary>
    /// The configured zip name is appended to dir directly rather than through Path.Combine, and
    /// the archive is read at once.
    /// </summary>
    static Inpx Index(string dir, string zip, ZipArchiveMode mode)
    {
        var inpx = new Inpx(dir + zip, mode);
        inpx.read();
        return inpx;
    }

    // as Model.Save
    static void Save(RootFolder root, string dir)
    {
        // The book index is written in sync mode and then the edit index in appendToEdit mode,
        // each opened for Update and closed before the next one is opened.
        var book = new Inpx(dir + Editor.config.bookZip, ZipArchiveMode.Update);
        root.writeToInpx(book, initMode.sync);
        book.Close();
        var edit = new Inpx(dir + Editor.config.editZip, ZipArchiveMode.Update);
        root.writeToInpx(edit, initMode.appendToEdit);
        edit.Close();
    }

    static string Line(string title, string file) => $"X,Y:\u0004sf:\u0004{title}\u0004\u0004\u0004{file}\u000499\u0004555\u00040\u0004fb2\u00042020-01-01\u0004ru\u00045\u0004\u0004";

    [Fact]
    public void FolderLoadedIntoRecords()
    {
        var dir = Catalogue();
        var root = Load(dir);
        // All six files become records, bad.fb2 included, whether loose or inside lib.zip at any
        // depth; the names are sorted because the scan order is not asserted.
        Assert.Equal(new[] { "a.fb2", "b.fb2", "bad.fb2", "c.fb2", "d.fb2", "e.fb2" }, root.RecordList.Select(r => r.FileName).OrderBy(n => n));
        var zip = root.FoldersList.Single();
        Assert.Equal("lib.zip", zip.LocalPath);
        // a folder two levels deep in a zip comes once, under its parent
        var sub = zip.FoldersList.Single();
        Assert.Equal("lib.zip\\sub\\deep", sub.FoldersList.Single().LocalPath);
        // Folder values are backslash-joined paths, so their last part names the record's own
        // folder inside the zip.
        Assert.Equal("sub", Rec(root, "d.fb2").getValue(desc.Folder).Split('\\').Last());
        // Loading only lists the books: none is parsed yet, so every status stays none while the
        // model already counts all six.
        Assert.All(root.RecordList, r => Assert.Equal(recordStatus.none, r.Status));
        Assert.Equal(6, Of(root).TotalBooks);
        // no index yet: an empty one, no error
        var index = Index(dir, Editor.config.bookZip, ZipArchiveMode.Read);
        Assert.False(index.HasError);
        Assert.Empty(index.entriesDict);
        // Syncing with the empty index matches no record, so none counts as initialised, giving
        // (6, 0).
        root.syncInpx(index, initMode.sync);
        Assert.Equal((6, 0), (root.TotalBooks, root.InitBooks));
        // a zip listed by ZipFolder.init: a folder whose name begins another's is no parent of it
        using (var z = ZipFile.Open(Path.Combine(dir, "two.zip"), ZipArchiveMode.Create))
            foreach (var name in new[] { "ab/f.fb2", "abc/g.fb2" })
                z.CreateEntry(name);
        // The entries are created empty, since only their paths feed the folder list, and the
        // archive is disposed before ZipFolder opens it.
        var two = new ZipFolder(root, "two.zip");
        two.init();
        Assert.Equal(new[] { "ab", "abc" }, two.FoldersList.Select(f => f.Folder));
    }

    [Fact]
    public void EveryBookRead()
    {
        var root = LoadAndRead(Catalogue());
        // Parsing reaches all six books; bad.fb2 counts as initialised and also as the single
        // error.
        Assert.Equal((6, 6, 1), (root.TotalBooks, root.InitBooks, root.ErrorBooks));
        Assert.True(root.IsCompleted && Of(root).IsCompleted);
        Assert.Equal(100, Of(root).Progress);
        var d = Rec(root, "d.fb2");
        // bookReader returns parsed fields; the author comes back as the last name, the first
        // name, a comma and a colon.
        Assert.Equal("SUB/D.FB2", d.bookReader(desc.title));
        Assert.Equal("Petrov,Ivan,:", d.bookReader(desc.author));
        Assert.Equal(("S", "2", "sf:"), (d.bookReader(desc.seria), d.bookReader(desc.seriaNum), d.bookReader(desc.genre)));
        // A failed parse still leaves bad.fb2 processed, not book, which is what keeps it out of
        // the saved index later.
        Assert.Equal(recordStatus.processed, Rec(root, "bad.fb2").Status);
    }

    [Fact]
    public void IndexSavedAndReadBack()
    {
        var dir = Catalogue();
        var root = LoadAndRead(dir);
        Rec(root, "b.fb2").editLine = "\u0004\u0004New";
        var doc = new XmlDocument();
        doc.LoadXml("<FictionBook><description/></FictionBook>");
        // saveAnno stores the document for c.fb2 and HasAnno marks it, so root.saveAnno below
        // writes it into the annotation archive.
        Rec(root, "c.fb2").saveAnno(ref doc);
        Rec(root, "c.fb2").HasAnno = true;
        Save(root, dir);
        // ZipFile.Open in Create mode does not create missing folders, so _index is made before
        // the annotation archive is opened.
        Directory.CreateDirectory(Path.Combine(dir, "_index"));
        using (var zip = ZipFile.Open(dir + Editor.config.annoZip, ZipArchiveMode.Create))
            root.saveAnno(zip);

        // A fresh tree over the same folder knows only what the three archives kept: book data,
        // edits and annotations.
        var again = Load(dir);
        again.syncInpx(Index(dir, Editor.config.bookZip, ZipArchiveMode.Read), initMode.sync);
        again.syncInpx(Index(dir, Editor.config.editZip, ZipArchiveMode.Read), initMode.appendToEdit);
        var annos = new Annos(dir + Editor.config.annoZip, ZipArchiveMode.Read);
        again.syncAnno(annos.entriesDict);
        // the bad book has no line: it is read again next time
        Assert.Equal(5, again.RecordList.Count(r => r.Status == recordStatus.book));
        Assert.Equal("SUB/DEEP/E.FB2", Rec(again, "e.fb2").bookReader(desc.title));
        Assert.Equal("New", Rec(again, "b.fb2").getValue(desc.title));
        // Both the title edit on b.fb2 and the annotation on c.fb2 make a record count as edited
        // after the reload.
        Assert.Equal(new[] { "b.fb2", "c.fb2" }, again.RecordList.Where(r => r.IsEdited).Select(r => r.FileName).OrderBy(n => n));
        // The entries dictionary is asserted empty after syncAnno has matched the saved
        // annotations to their records.
        Assert.Empty(annos.entriesDict);
    }

    [Fact]
    public void ExternalInpxReadInBothModes()
    {
        var dir = Catalogue();
        // The external index lies beside the catalogue folder, not inside it, so it is not scanned
        // as a book archive.
        var inpx = Path.Combine(Path.GetDirectoryName(dir), "lib.inpx");
        using (var zip = ZipFile.Open(inpx, ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("lib.inp").Open()))
            w.Write(Line("ExtB", "b") + "\r\n" + Line("Again", "b") + "\r\n" + Line("ExtC", "c") + "\r\n");
        var root = LoadAndRead(dir);
        // cleardata on b.fb2 alone drops its parsed data, so setdpdata has one book without data
        // to fill while c.fb2 keeps its own.
        Rec(root, "b.fb2").TryInpx(null, initMode.cleardata);
        // The external lib.inp holds two lines with key b followed by one with key c.
        var ext = new InpxLibrusec(inpx, ZipArchiveMode.Read);
        ext.read();

        // setdpdata fills only books without data
        root.syncInpx(ext, initMode.setdpdata);
        // b.fb2 takes ExtB from the first of its two lines, while c.fb2 keeps its parsed title
        // because it already had data.
        Assert.Equal(("ExtB", "C.FB2"), (Rec(root, "b.fb2").bookReader(desc.title), Rec(root, "c.fb2").bookReader(desc.title)));
        // LibId comes from the line's 555 field; Folder is lib.zip, where the record lives, since
        // the line has no folder field.
        Assert.Equal(("555", "lib.zip"), (Rec(root, "b.fb2").bookReader(desc.LibId), Rec(root, "b.fb2").bookReader(desc.Folder)));
        // the line after a repeated key is read too
        root.syncInpx(ext, initMode.setdata);
        // setdata replaces data that was already parsed, so c.fb2's title becomes ExtC.
        Assert.Equal("ExtC", Rec(root, "c.fb2").bookReader(desc.title));
    }

    [Fact]
    public void BooksRestoredFromIndex()
    {
        var dir = Catalogue();
        var root = LoadAndRead(dir);
        // Every parsed book is written to the index before cleardata empties all records.
        Save(root, dir);
        root.syncInpx(null, initMode.cleardata);
        Assert.All(root.RecordList, r => Assert.Equal(recordStatus.none, r.Status));

        // restoreBooks brings back data from the book index, loose a.fb2 included; bad.fb2 had no
        // line, so five books remain.
        root.syncInpx(Index(dir, Editor.config.bookZip, ZipArchiveMode.Read), initMode.restoreBooks);
        Assert.Equal("A", Rec(root, "a.fb2").bookReader(desc.title));
        Assert.Equal(5, root.RecordList.Count(r => r.Status == recordStatus.book));
    }

    [Fact]
    public void MergedInpxExportedAndReadBack()
    {
        var dir = Catalogue();
        var root = LoadAndRead(dir);
        Rec(root, "d.fb2").editLine = "\u0004\u0004Edited";
        var path = Path.Combine(Path.GetDirectoryName(dir), "out.inpx");
        // InpxMake writes a standalone index at path, and makeNewInpx puts the edited title into
        // it, as the reload below shows.
        var make = new InpxMake(path);
        root.writeToInpx(make, initMode.makeNewInpx);
        make.Close();
        using (var zip = ZipFile.OpenRead(path))
        {
            // The new archive holds only collection.info and data.inp, and the info's last line
            // names the compatible format.
            Assert.Equal(new[] { "collection.info", "data.inp" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            using (var r = new StreamReader(zip.GetEntry("collection.info").Open()))
                Assert.Equal("LightLib compatible", r.ReadToEnd().Trim().Split('\n').Last().Trim());
        }

        // A plain Load without parsing, so every title in other comes from the exported file read
        // as an external index.
        var other = Load(dir);
        var ext = new InpxLibrusec(path, ZipArchiveMode.Read);
        ext.read();
        other.syncInpx(ext, initMode.setdata);
        Assert.Equal("Edited", Rec(other, "d.fb2").bookReader(desc.title));
        Assert.Equal(5, other.RecordList.Count(r => r.Status == recordStatus.book));
    }

    [Fact]
    public void DataAndEditsCleared()
    {
        var root = LoadAndRead(Catalogue());
        foreach (var r in root.RecordList)
            r.editLine = "\u0004\u0004T";
        // clearrecord on a.fb2 also drops that record's edit, leaving five of six edited.
        Rec(root, "a.fb2").TryInpx(null, initMode.clearrecord);
        Assert.Equal(5, root.RecordList.Count(r => r.IsEdited));
        root.syncInpx(null, initMode.clearedit);
        Assert.DoesNotContain(root.RecordList, r => r.IsEdited);

        root.syncInpx(null, initMode.cleardata);
        var b = Rec(root, "b.fb2");
        // After cleardata b.fb2 has status none and an empty title, yet its bookLine still gives
        // the key b.fb2, so the record can still be matched to index lines.
        Assert.Equal((recordStatus.none, "", "b.fb2"), (b.Status, b.bookReader(desc.title), RecordBase.getKey(b.bookLine)));
    }

    [Fact]
    public void IndexFollowsFoldersAddedAndRemoved()
    {
        var dir = Catalogue();
        // The saved index has the old layout: a.fb2 at the top and one entry for each of lib.zip's
        // three folders.
        Save(LoadAndRead(dir), dir);
        File.Delete(Path.Combine(dir, "a.fb2"));
        // Deleting a.fb2 and renaming lib.zip leave index entries without a folder and folders
        // without an entry.
        File.Move(Path.Combine(dir, "lib.zip"), Path.Combine(dir, "new.zip"));
        var root = Load(dir);
        // a folder's own index is read while another program has it open
        using (File.OpenRead(dir + Editor.config.bookZip))
            Assert.NotNull(root.rawData(sys.TrimSeparator(Editor.config.bookZip)));
        // as Model.init
        var book = Index(dir, Editor.config.bookZip, ZipArchiveMode.Read);
        // Starts from every index key; after findNotUsed only the keys that no folder claimed
        // remain, one data.inp for each of lib.zip's folders.
        var notUsed = new List<string>(book.entriesDict.Keys);
        root.QueryChild(Msg.findNotUsed, book, notUsed);
        Assert.Equal(new[] { "lib.zip\\data.inp", "lib.zip\\sub\\data.inp", "lib.zip\\sub\\deep\\data.inp" }, notUsed.OrderBy(n => n));
        book.syncNotUsed(notUsed);
        var news = new List<BaseFolder>();
        // findNew collects the folders that have no index entry yet: new.zip and its two nested
        // folders, parents first.
        root.QueryChild(Msg.findNew, book, news);
        Assert.Equal(new[] { "new.zip", "new.zip\\sub", "new.zip\\sub\\deep" }, news.Select(f => f.LocalPath));
        root.syncInpx(book, initMode.sync);
        // syncInpx fills the records from the index lines, then updateSync writes the current
        // folders back before Close saves the archive.
        root.updateSync(book, initMode.sync);
        book.Close();

        // Reopened for reading to check what Close wrote.
        var saved = Index(dir, Editor.config.bookZip, ZipArchiveMode.Read);
        // the line of the removed a.fb2 is dropped, and so is the folder that is gone
        Assert.Null(saved.readFolderLines(""));
        Assert.DoesNotContain(saved.entriesDict.Keys, k => k.StartsWith("lib.zip"));
    }

    [Fact]
    public void AnnotationsOfOtherFoldersKeptWhenOneIsSelected()
    {
        var dir = Catalogue();
        var root = Load(dir);
        var doc = new XmlDocument();
        doc.LoadXml("<FictionBook><description/></FictionBook>");
        foreach (var name in new[] { "a.fb2", "c.fb2" })
        {
            // The same document is stored for a.fb2 at the top and for c.fb2 inside lib.zip, in
            // two different folders.
            Rec(root, name).saveAnno(ref doc);
            Rec(root, name).HasAnno = true;
        }
        // lib.zip selected in the tree, then saved as Model.saveAnno
        root.loadRecordList(root.FoldersList.Single());
        using (var zip = ZipFile.Open(dir + Editor.config.annoZip, ZipArchiveMode.Create))
            root.saveAnno(zip);

        var again = Load(dir);
        again.syncAnno(new Annos(dir + Editor.config.annoZip, ZipArchiveMode.Read).entriesDict);
        // Both annotations come back, so saving while lib.zip is the selected list still writes
        // a.fb2's annotation.
        Assert.Equal(new[] { "a.fb2", "c.fb2" }, again.RecordList.Where(r => r.HasAnno).Select(r => r.FileName).OrderBy(n => n));
    }

    [Fact]
    public void BrokenIndexClosesTheModelAndItsArchives()
    {
        var dir = Catalogue();
        // The book index is replaced by text that is not a zip, so reading it sets HasError.
        File.WriteAllText(dir + Editor.config.bookZip, "junk");
        using (var zip = ZipFile.Open(dir + Editor.config.annoZip, ZipArchiveMode.Create))
            zip.CreateEntry("\\a.fb2");
        var model = Of(Load(dir));
        // as Model.init on a read error
        model.bookZip = Index(dir, Editor.config.bookZip, ZipArchiveMode.Read);
        model.editZip = Index(dir, Editor.config.editZip, ZipArchiveMode.Read);
        model.annoZip = new Annos(dir + Editor.config.annoZip, ZipArchiveMode.Read);
        Assert.True(model.bookZip.HasError);
        // A SynchronizationContext is set only when config has none, so one set earlier is kept.
        Editor.config.context ??= new System.Threading.SynchronizationContext();
        // Close drops the tree as well as the three archives that the model holds.
        model.Close();
        Assert.Null(model.Root);
        // anno.zip is let go, so the next save can replace it
        File.Open(dir + Editor.config.annoZip, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
    }

    [Fact]
    public void EditedBooksSortedFirst()
    {
        var root = Load(Catalogue());
        Rec(root, "e.fb2").editLine = "\u0004\u0004T";
        // SortEdited moves edited records to the front, so e.fb2, the last entry written to the
        // zip, leads after its edit.
        root.SortEdited();
        Assert.Equal("e.fb2", root.RecordList.First().FileName);
    }
}
