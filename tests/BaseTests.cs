using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Base;
using Xunit;

public class BaseTests
{
    static string Zip(string path, params (string name, byte[] data)[] entries)
    {
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            foreach (var (name, data) in entries)
                using (var s = zip.CreateEntry(name).Open())
                    s.Write(data);
        return path;
    }

    static byte[] Bytes(string s) => Encoding.UTF8.GetBytes(s);

    [Fact]
    public void IndexLineReadAndWrittenByField()
    {
        string line = "A,B:\u0004sf:\u0004Title\u0004\u0004\u000412";
        Assert.Equal("Title", RecordBase.DescToString(line, desc.title));
        Assert.Equal("", RecordBase.DescToString(line, desc.seria));
        Assert.Equal("", RecordBase.DescToString(line, desc.publisher));
        RecordBase.WriteToLine(ref line, desc.seria, "S");
        RecordBase.WriteToLine(ref line, desc.publisher, "P;C;2000;");
        RecordBase.WriteToLine(ref line, desc.ext, "fb2");
        Assert.Equal(sys.descCount, line.Count(c => c == '\u0004'));
        Assert.Equal("A,B:\u0004sf:\u0004Title\u0004S\u0004\u000412\u0004\u0004\u0004\u0004fb2\u0004\u0004\u0004\u0004\u0004\u0004\u0004P;C;2000;", line);
        Assert.Equal("12.fb2", RecordBase.getKey(line));
        Assert.Equal("C", RecordBase.getPublisherIndex(RecordBase.DescToString(line, desc.publisher), 1));
    }

    [Fact]
    public void BookReadFromZipAndFromPlainFile()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllBytes(Path.Combine(dir, "a.fb2"), Bytes("plain"));
        var nested = Zip(Path.Combine(dir, "n.zip"), ("c.fb2", Bytes("nested")));
        var lib = Zip(Path.Combine(dir, "lib.zip"), ("sub/b.fb2", Bytes("inner")), ("c.fb2.zip", File.ReadAllBytes(nested)));

        var plain = new FileRec(Path.Combine(dir, "a.fb2"));
        Assert.True(plain.IsSingle);
        Assert.Equal("plain", Encoding.UTF8.GetString(plain.bookStream.ToArray()));

        var inner = new FileRec(lib + "\\sub\\b.fb2", RecOpt.onlybookstream);
        Assert.False(inner.IsSingle);
        Assert.Equal(".fb2", inner.bookExt);
        Assert.Equal("inner", Encoding.UTF8.GetString(inner.bookStream.ToArray()));

        var inZip = new FileRec(lib + "\\c.fb2.zip");
        Assert.True(inZip.IsNested);
        Assert.Equal(lib + "\\c.fb2.zip\\c.fb2", inZip.bookName);
        Assert.Equal("nested", Encoding.UTF8.GetString(inZip.bookStream.ToArray()));

        Assert.False(new FileRec(lib + "\\sub\\none.fb2").ExistsOnDisk);
    }

    [Fact]
    public void ZipFoldersAndFilesListed()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var lib = Zip(Path.Combine(dir, "lib.zip"), ("z.fb2", Bytes("1")), ("a/x.fb2", Bytes("22")), ("a/b/y.inp", Bytes("3")), ("e/", new byte[0]));
        using (var alt = ZipAlt.getZipAlt(lib, false))
        {
            Assert.Equal(new[] { "a", "a\\b", "e" }, alt.getFolders());
            Assert.Equal(new[] { "z.fb2" }, alt.getFiles(""));
            Assert.Equal(new[] { "a\\x.fb2" }, alt.getFiles("a"));
            Assert.Equal(new[] { "a\\b\\y.inp" }, alt.GetEntries(".inp"));
            Assert.Equal(2, alt.getEntrySize("a\\x.fb2"));
        }
        Assert.True(ZipAlt.getZipAlt(Path.Combine(dir, "none.zip"), false).HasError);
    }

    [Fact]
    public void GenreLineParsedIntoGenres()
    {
        var genres = new GenresCollection("prose_su_classics:unknown_code:").array;
        Assert.Equal(new[] { "prose_su_classics", "unknown_code" }, genres.Select(g => g.code));
        Assert.Equal("Советская классика", genres[0].Title);
        Assert.Equal("Проза", genres[0].title.Title);
        Assert.Equal("unknown_code", genres[1].Title);
        Assert.Same(genres[0], TitleGenres.GenresDict["Советская классика"]);
    }
}
