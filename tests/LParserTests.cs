/*
 * Tests for the library's dump parser and the jobs built on it. Each test writes small SQL dumps
 * into a fresh temp folder, builds the tables with Librusec.create, and parses them. It then
 * checks the joined book grid, the filters, the marks, the stored series priority, the settings
 * file and the .inpx archives made from the marked books. The update test serves the dumps from a
 * local HTTP listener and counts its requests. Static settings on config are shared by all tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using LParser;
using LParser.Model;
using Xunit;

public class LParserParseTests
{
    // The authors' names table as the program's start builds it, reading the dump the address names.
    static FAvtorName Tab(string dir, string file)
    {
        // Both folders passed to create are the same temp folder, so the names table reads the
        // dump written there.
        var tab = Librusec.create(dir, dir).AvtorName;
        tab.Url = "http://localhost/" + file;
        return tab;
    }

    [Fact]
    public void DumpPlainAndGzippedParsesIntoTable()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // After C# unescaping, the dump holds MySQL backslash escapes ('a\\b' and 'say \"hi\"'),
        // and the checks below expect them undone: a\b and say "hi". Each NULL is expected to come
        // back as an empty string.
        var sql = "-- comment\nINSERT INTO `libavtorname` VALUES (1,'John',NULL,'Smith'),(2,'a\\\\b','say \\\"hi\\\"',NULL);\n";
        File.WriteAllText(Path.Combine(dir, "names.sql"), sql);
        // The same text is also written gzip-compressed, and the loop below holds both files to
        // identical results.
        using (var gz = new GZipStream(File.Create(Path.Combine(dir, "names.sql.gz")), CompressionLevel.Optimal))
            gz.Write(System.Text.Encoding.UTF8.GetBytes(sql));

        foreach (var file in new[] { "names.sql", "names.sql.gz" })
        {
            var tab = Tab(dir, file);
            // The absent-file case at the end calls parse without this step and still gets false,
            // with Error set and Items left null.
            tab.beginParse();
            Assert.True(tab.parse(), tab.Error);
            var rows = tab.Items.Cast<FAvtorNameItem>().ToList();
            Assert.Equal(new[] { 1, 2 }, rows.Select(r => r.aid));
            Assert.Equal("", rows[0].MiddleName);
            // Inp joins last name and first name with apostrophes, and the empty middle name adds
            // nothing after the last one.
            Assert.Equal("Smith'John'", rows[0].Inp);
            Assert.Equal("a\\b", rows[1].FirstName);
            Assert.Equal("say \"hi\"", rows[1].MiddleName);
            Assert.Equal("", rows[1].LastName);
        }

        var missing = Tab(dir, "absent.sql");
        Assert.False(missing.parse());
        Assert.NotNull(missing.Error);
        Assert.Null(missing.Items);
    }
}

// The jobs of 003_LParser on a small made-up library, built as the program's start builds it.
public class LParserJobTests
{
    /// <summary>
    /// The jobs run off the test thread. A plain SynchronizationContext, which queues posted work
    /// to the thread pool, gives them one to post to.
    /// </summary>
    static LParserJobTests() => config.context = new SynchronizationContext();

    // Each table's dump, in the column layouts Librusec.create gives the tables.
    static readonly Dictionary<string, string> Dumps = new()
    {
        ["FBook"] = "INSERT INTO `libbook` VALUES (1,1000,'2009-01-02 10:00:00','Alpha','','ru','en','fb2','',2009,'0','','','k1'),"
            + "(2,2000,'2009-06-15 10:00:00','Beta\\'s','','en','','fb2','',2009,'1','','',''),(3,3000,'2010-03-01 10:00:00','Gamma','','ru','','epub','',0,'0','','',''),"
            + "(4,4000,'2011-12-31 10:00:00','Delta','','ru','','','',0,'','','','');",
        ["FAvtor"] = "INSERT INTO `libavtor` VALUES (1,10,''),(1,11,'t'),(2,11,''),(3,99,'');",
        ["FAvtorName"] = "INSERT INTO `libavtorname` VALUES (10,'John','','Smith'),(11,'Ann','B','Lee');",
        ["FSeq"] = "INSERT INTO `libseq` VALUES (1,100,3,0),(1,101,0,0),(2,100,4,0),(3,102,1,0);",
        ["FSeqName"] = "INSERT INTO `libseqname` VALUES (100,'Saga','ru',0,0,0,''),(101,'Cycle','ru',0,0,0,'Time');",
        ["FGenre"] = "INSERT INTO `libgenre` VALUES (1,1),(1,2),(3,2);",
        ["FGenreName"] = "INSERT INTO `libgenrelist` VALUES (1,'sf','Fiction','sf',0),(2,'det','Detective','det',0);",
        ["FRate"] = "INSERT INTO `librate` VALUES (1,5,'4'),(1,6,'5'),(1,7,'5');",
    };

    /// <summary>
    /// The trailing separator is needed because paths are built by plain concatenation, as in dir +
    /// "seqSort.dat" below.
    /// </summary>
    static string NewDir() => Directory.CreateTempSubdirectory().FullName + Path.DirectorySeparatorChar;

    /// <summary>
    /// Each table's dump is looked up by the table's class name and written to its sqlName. parse
    /// returns before the work ends, so the test spins up to 20 s until IsParsing clears. Passing a
    /// folder lets a second library be built over files the first one saved.
    /// </summary>
    static Librusec Build(string dir = null)
    {
        dir ??= NewDir();
        var lib = Librusec.create(dir, dir);
        foreach (var t in lib.tabsList)
        {
            t.Url = "http://localhost/" + t.GetType().Name + ".sql";
            File.WriteAllText(t.sqlName, Dumps[t.GetType().Name]);
        }
        lib.parse();
        Assert.True(SpinWait.SpinUntil(() => !lib.IsParsing, 20000));
        return lib;
    }

    /// <summary>
    /// Single throws unless exactly one row has the id, so a missing or duplicated book fails the
    /// test here.
    /// </summary>
    static FCommonItem Book(Librusec lib, int id) => lib.Common.Items.Single(i => i.BookId == id);

    [Fact]
    public void UpdateDownloadsEachDumpAndSkipsUnchanged()
    {
        var dir = NewDir();
        var lib = Librusec.create(dir, dir);
        // Binding to port 0 makes the system pick a free port. The listener is stopped at once so
        // that HttpListener can take that port.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port, requests = 0;
        probe.Stop();
        // The server closure captures this variable, so reassigning it later changes the
        // Last-Modified header of every later response.
        var modified = "Wed, 01 Jan 2020 00:00:00 GMT";
        var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // GetContext blocks until a request comes in. Once server.Close runs in the finally block,
        // it throws and the empty catch ends the loop. The body is the dump named by the request
        // path's file name without its extension.
        System.Threading.Tasks.Task.Run(() =>
        {
            try
            {
                while (true)
                {
                    var ctx = server.GetContext();
                    Interlocked.Increment(ref requests);
                    var body = System.Text.Encoding.UTF8.GetBytes(Dumps[Path.GetFileNameWithoutExtension(ctx.Request.Url.AbsolutePath)]);
                    ctx.Response.Headers["Last-Modified"] = modified;
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        });
        try
        {
            foreach (var t in lib.tabsList)
                t.Url = $"http://127.0.0.1:{port}/{t.GetType().Name}.sql";
            lib.update(true);
            Assert.True(SpinWait.SpinUntil(() => !lib.IsUpdating && lib.tabsList.All(t => t.HasUpdated && File.Exists(t.sqlName)), 30000));
            // LastModified is expected as the header's UTC time converted to local time, in
            // round-trip "o" format.
            var date = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("o");
            Assert.All(lib.tabsList, t => { Assert.Equal(Dumps[t.GetType().Name], File.ReadAllText(t.sqlName)); Assert.Equal(date, t.LastModified); });
            // Eight tables giving 16 requests means two per table when its dump is new. The repeat
            // below adds only one per table, because the date has not changed.
            Assert.Equal(16, requests);

            lib.update(true);
            Assert.True(SpinWait.SpinUntil(() => !lib.IsUpdating, 30000));
            Assert.Equal(16 + 8, requests);
            Assert.All(lib.tabsList, t => Assert.True(t.HasUpdated));

            // A changed dump is fetched again over the old file, and keeps its new date.
            modified = "Thu, 02 Jan 2020 00:00:00 GMT";
            // After the date change, each table again costs two requests, 24 + 16 = 40. The next
            // run costs one each, 40 + 8 = 48, since the new date is now stored.
            foreach (var total in new[] { 24 + 16, 40 + 8 })
            {
                lib.update(true);
                Assert.True(SpinWait.SpinUntil(() => !lib.IsUpdating, 30000));
                Assert.Equal(total, requests);
            }

            // A malformed address ends its tab's update, and the other tabs are still checked.
            lib.Books.Url = "http//127.0.0.1/FBook.sql";
            lib.update(true);
            Assert.True(SpinWait.SpinUntil(() => !lib.IsUpdating, 30000));
            // The tab with the malformed address makes no request, so only the other seven count:
            // 48 + 7.
            Assert.Equal(48 + 7, requests);
        }
        finally
        {
            if (lib.IsUpdating) lib.update(true);
            server.Close();
        }
    }

    [Fact]
    public void SettingsAreStoredAndReadBack()
    {
        // configFile is static, so it is pointed at a fresh file before SetData writes to it.
        config.configFile = NewDir() + "config.xml";
        // The file begins with an XML declaration and a comment before the root, and reading it
        // must get past both.
        File.WriteAllText(config.configFile, "<?xml version=\"1.0\"?><!-- settings --><config/>");
        config.SetData("view.width", 5);
        Assert.Equal("5", config.GetString("view.width"));
        // The settings are saved to a file not there yet, as on the first start.
        config.configFile += ".new";
        config.Save();
        Assert.Equal("5", config.GetString("view.width"));
    }

    [Fact]
    public void ParseJoinsEveryTableIntoCommonGrid()
    {
        var lib = Build();
        Assert.Empty(lib.errorList);
        // Book 3 has an author id with no name row, and book 4 has no author row at all. Both must
        // still appear in the grid.
        Assert.Equal(new[] { 1, 2, 3, 4 }, lib.Common.Items.Select(i => i.BookId));
        var b1 = Book(lib, 1);
        b1.currentInpType = InpType.inp15;
        // Book 1 has two series: Saga with number 3 and Cycle with number 0. The series field and
        // the number field list them in the same order, Cycle first. The date is cut to the day.
        Assert.Equal(string.Join('\x04', "Smith'John':Lee'Ann'B:", "sf:det:", "Alpha", "Cycle\"Saga\"", "0:3", "1", "1000", "1", "0", "fb2", "2009-01-02", "ru", "5", "k1", ""),
            b1.currentOutputInp("inp"));
        // The votes 4, 5 and 5 average 4.67, shown as 4.7. Interpolating 4.7 uses the current
        // culture's decimal separator, as the grid's text is expected to.
        Assert.Equal($"{4.7} (3)", b1.Rate);
        Assert.Equal("Fiction/Detective", b1.Genre);
        // In Cycle/Saga order, Cycle's number 0 shows as empty and Saga's as 3.
        Assert.Equal("/3", b1.SeqNum);
        Assert.Equal(("4", "Beta's"), (Book(lib, 2).SeqNum, Book(lib, 2).Title));
        // Series 102 has no name row, so book 3 shows no series.
        Assert.Equal("", Book(lib, 3).Seq);
        Assert.Equal("неизв.о автор:", Book(lib, 3).makeInpDict()["AUTHOR"]);
        Assert.Equal("epub", Book(lib, 4).FileType);
    }

    [Fact]
    public void EachFilterChoosesBooks()
    {
        var lib = Build();
        var c = lib.Common;
        var f = c.filter;
        // All five filters are unmarked before each case, so only the one the case sets takes
        // part. Their From and To values are not reset.
        int[] run(Action set)
        {
            foreach (FilterBase x in new FilterBase[] { f.deleteFilter, f.timeFilter, f.bookidFilter, f.filetypeFilter, f.langFilter })
                x.IsMarked = false;
            set();
            c.applyFilter();
            return c.Items.Where(i => i.IsFit).Select(i => i.BookId).ToArray();
        }
        // Only book 2 carries the deleted flag '1'.
        Assert.Equal(new[] { 1, 3, 4 }, run(() => f.deleteFilter.IsMarked = true));
        // The bounds are yyyymmdd numbers. Book 2 (2009-06-15) and book 3 (2010-03-01) fall in the
        // range, while book 1 is earlier and book 4 later.
        Assert.Equal(new[] { 2, 3 }, run(() => { f.timeFilter.IsMarked = true; f.timeFilter.From = 20090601; f.timeFilter.To = 20101231; }));
        Assert.True(f.TimeActive);
        Assert.Equal(new[] { 2, 3 }, run(() => { f.bookidFilter.IsMarked = true; f.bookidFilter.From = 2; f.bookidFilter.To = 3; }));
        Assert.True(f.BookIdActive && !f.TimeActive);
        // A positive upper bound is the range's maximum; an empty one keeps the computed maximum.
        foreach (var (to, max) in new (int?, int)[] { (9, 9), (null, 4) })
        {
            // From is still 2 from the case above, so only To varies. With no upper bound the
            // maximum is the highest book id, 4.
            Assert.Equal(new[] { 2, 3, 4 }, run(() => { f.bookidFilter.IsMarked = true; f.bookidFilter.To = to; }));
            Assert.Equal((2, max), (f.MinBookId, f.MaxBookId));
        }
        Assert.Equal(new[] { 3, 4 }, run(() => { f.filetypeFilter.IsMarked = true; f.filetypeFilter.NonFb2 = true; }));
        // Book 2 is the only book whose language is en.
        Assert.Equal(new[] { 2 }, run(() => { f.langFilter.IsMarked = true; f.langFilter.En = true; }));
        Assert.Equal((1, 2000L, 420L), (c.FitCount, c.FitSize, c.FitSizeZip));
        c.cancelFilter();
        Assert.Equal(4, c.FitCount);
        // A new FilterManager over the grid's folder reads the En choice back, so the filter
        // choices are saved there.
        Assert.True(new FilterManager(lib.Common.Dir as string).langFilter.En);
    }

    [Fact]
    public void MarkAndUnmarkRecount()
    {
        var c = Build().Common;
        var items = c.Items.ToList();
        // Nothing is marked after a build, and the one-argument form flips each item. Books 1 and
        // 2 become marked: sizes 1000 + 2000 = 3000.
        c.changeFit(items.Take(2));
        Assert.Equal((2, 3000L, 630L), (c.FitCount, c.FitSize, c.FitSizeZip));
        c.changeFit(items.Skip(1), true);
        Assert.Equal((4, 10000L, 6930L), (c.FitCount, c.FitSize, c.FitSizeZip));
        // Flipping book 1 unmarks it, and passing false unmarks book 4, which leaves books 2 and
        // 3.
        c.changeFit(items.Take(1));
        c.changeFit(items.Skip(3), false);
        Assert.Equal(new[] { 2, 3 }, items.Where(i => i.IsFit).Select(i => i.BookId));
    }

    [Fact]
    public void SeriesPriorityIsSavedAndReadBack()
    {
        var dir = NewDir();
        var lib = Build(dir);
        int refreshed = 0;
        // The callback counts how many times a priority change asks for a refresh.
        lib.Common.PriorityChanged = () => refreshed++;
        var b1 = Book(lib, 1);
        Assert.Equal("Cycle/Saga", b1.Seq);
        // Choosing Saga as the first series reorders Seq at once and saves the preferred name to
        // seqSort.dat.
        b1.FirstSeq = b1.SeqPriorList.Single(s => s.Name == "Saga");
        Assert.Equal(1, refreshed);
        Assert.Equal("Saga/Cycle", b1.Seq);
        Assert.Equal(new[] { "Saga" }, File.ReadAllLines(dir + "seqSort.dat"));

        var again = Build(dir);
        Assert.Equal("Saga/Cycle", Book(again, 1).Seq);
        var managed = again.Common.seqPriority.managerItems().Single();
        // Saga is used by books 1 and 2, so the rebuilt priority list reports two books for it.
        Assert.Equal(("Saga", 2, 1), (managed.nameitem.seqname, managed.books, managed.index));
    }

    [Fact]
    public void InpxFromZipsAndFoldersReadsBack()
    {
        var lib = Build();
        var c = lib.Common;
        // The zip entries are empty; only their names matter for matching books.
        static void zip(string file, params string[] names)
        {
            using var z = ZipFile.Open(file, ZipArchiveMode.Create);
            foreach (var n in names) z.CreateEntry(n);
        }
        static Dictionary<string, string> read(string folder)
        {
            // The .inpx is expected as the only one in the lib.rus.ec subfolder of the scanned
            // folder.
            var file = Directory.GetFiles(Path.Combine(folder, "lib.rus.ec"), "*.inpx").Single();
            using var z = ZipFile.OpenRead(file);
            return z.Entries.ToDictionary(e => e.FullName, e => new StreamReader(e.Open()).ReadToEnd());
        }

        var zipDir = NewDir().TrimEnd(Path.DirectorySeparatorChar);
        zip(Path.Combine(zipDir, "a.zip"), "1.fb2", "2.fb2", "x.fb2");
        c.changeFit(c.Items.Where(i => i.BookId < 3), true);
        var maker = new InpxMaker(InpType.inp15, c.getFit(InpType.inp15, InpxStatus.Full), zipDir);
        maker.run();
        var inpx = read(zipDir);
        Assert.Equal(new[] { "a.inp", "collection.info", "version.info" }, inpx.Keys.OrderBy(k => k, StringComparer.Ordinal));
        var info = inpx["collection.info"].Split(Environment.NewLine);
        // The third line of collection.info differs by format: 65536 here for inp15, and 65537
        // below for inp17.
        Assert.Equal(("65536", "Books: 2"), (info[2], info[3]));
        var lines = inpx["a.inp"].Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\x04')).ToList();
        Assert.All(lines, l => Assert.Equal(15, l.Length));
        Assert.Equal(new[] { "1:0", "2:1" }, lines.Select(l => l[5] + ":" + l[14]));
        // x.fb2 matches no marked book, so it is listed with its zip name and a backslash.
        Assert.Equal(new[] { "a.zip\\x.fb2" }, maker.missedList);

        var treeDir = NewDir().TrimEnd(Path.DirectorySeparatorChar);
        zip(Path.Combine(treeDir, "a.zip"), "1.fb2");
        File.WriteAllText(Path.Combine(treeDir, "3.epub"), "");
        Directory.CreateDirectory(Path.Combine(treeDir, "sub"));
        File.WriteAllText(Path.Combine(treeDir, "sub", "2.fb2"), "");
        c.changeFit(c.Items.Where(i => i.BookId == 3), true);
        maker = new InpxMaker(InpType.inp17, c.getFit(InpType.inp17, InpxStatus.Full), treeDir);
        maker.run();
        inpx = read(treeDir);
        // Every zip, the root folder and each subfolder gets its own .inp. Files lying directly in
        // the scanned folder go to ".inp" with an empty folder field.
        Assert.Equal(new[] { ".inp", "a.zip.inp", "collection.info", "structure.info", "sub.inp", "version.info" }, inpx.Keys.OrderBy(k => k, StringComparer.Ordinal));
        Assert.Equal("65537", inpx["collection.info"].Split(Environment.NewLine)[2]);
        // Book id and folder field of each .inp.
        string[] row(string name) => inpx[name].TrimEnd().Split('\x04');
        Assert.Equal(new[] { "1", "a.zip", "3", "", "2", "sub" }, new[] { "a.zip.inp", ".inp", "sub.inp" }.SelectMany(n => new[] { row(n)[5], row(n)[12] }));
        Assert.All(new[] { "a.zip.inp", ".inp", "sub.inp" }, n => Assert.Equal(17, row(n).Length));
        Assert.Equal(new[] { "\\a.zip" }, maker.missedList);
    }

    [Fact]
    public void SavedInpLinesTakeTheirFolder()
    {
        var c = Build().Common;
        c.changeFit(c.Items.Where(i => i.BookId == 1), true);
        var line = c.getFit(InpType.inp17, InpxStatus.working).Single().item.currentOutputInp("inp").Split('\x04');
        // With the working status, the folder field holds the placeholder text undefined.
        Assert.Equal((17, "undefined"), (line.Length, line[12]));

        var folder = c.mark.folder;
        (folder.prefix, folder.id1, folder.separator, folder.id2, folder.suffix) = ("fb2-", "1", "-", "4", ".zip");
        c.mark.sequence.First = true;
        line = c.getFit(InpType.inp17, InpxStatus.sourceVersion).Single().item.currentOutputInp("inp").Split('\x04');
        // With sequence.First set, only the first series, Cycle, is written, together with its
        // number 0.
        Assert.Equal(("Cycle", "0", "fb2-1-4.zip"), (line[3], line[4], line[12]));
        // The saved .inp file name is the folder name without its .zip suffix.
        Assert.Equal("fb2-1-4", c.saveInpFileName());
    }
}
