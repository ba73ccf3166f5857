/*
 * Tests of Base: reading a book through a zip stored inside a zip on disk, and parsing a
 * colon-separated genre line into genre objects.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Base;
using Xunit;

public class BaseTests
{
    internal static string Zip(string path, params (string name, byte[] data)[] entries)
    {
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            foreach (var (name, data) in entries)
                using (var s = zip.CreateEntry(name).Open())
                    s.Write(data);
        return path;
    }

    internal static byte[] Bytes(string s) => Encoding.UTF8.GetBytes(s);

    [Fact]
    public void BookReadFromAZipInAZip()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var nested = Zip(Path.Combine(dir, "n.zip"), ("c.fb2", Bytes("nested")));
        // The outer archive's entry holds the whole inner zip, so the path lib\c.fb2.zip must be
        // opened as an archive again to reach c.fb2 and its text "nested".
        var lib = Zip(Path.Combine(dir, "lib.zip"), ("c.fb2.zip", File.ReadAllBytes(nested)));

        var inZip = new FileRec(lib + "\\c.fb2.zip");
        Assert.True(inZip.IsNested);
        Assert.Equal(lib + "\\c.fb2.zip\\c.fb2", inZip.bookName);
        Assert.Equal("nested", Encoding.UTF8.GetString(inZip.bookStream.ToArray()));

        Assert.False(new FileRec(lib + "\\none.fb2").ExistsOnDisk);
    }

    [Fact]
    public void GenreLineParsedIntoGenres()
    {
        // The trailing colon must yield no empty third genre; an unlisted code keeps the code as
        // its title, and the listed one is found by its title in GenresDict as the same instance.
        var genres = new GenresCollection("prose_su_classics:unknown_code:").array;
        Assert.Equal(new[] { "prose_su_classics", "unknown_code" }, genres.Select(g => g.code));
        Assert.Equal("Советская классика", genres[0].Title);
        Assert.Equal("Проза", genres[0].title.Title);
        Assert.Equal("unknown_code", genres[1].Title);
        Assert.Same(genres[0], TitleGenres.GenresDict["Советская классика"]);
    }
}
