using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using LParser;
using LParser.Model;
using Xunit;

public class LParserParseTests
{
    static FAvtorName Tab(string dir, string file) => new FAvtorName
    {
        Dir = dir,
        setting = new TabSetting(new XElement("AvtorName")) { Url = "http://127.0.0.1/" + file },
        shema = new Shema().dig("aid", 11).str("First", 99).str("Middle", 99).str("Last", 99)
    };

    [Fact]
    public void DumpPlainAndGzippedParsesIntoTable()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var sql = "-- comment\nINSERT INTO `libavtorname` VALUES (1,'John',NULL,'Smith'),(2,'a\\\\b','say \\\"hi\\\"','Ann');\n";
        File.WriteAllText(Path.Combine(dir, "names.sql"), sql);
        using (var gz = new GZipStream(File.Create(Path.Combine(dir, "names.sql.gz")), CompressionLevel.Optimal))
            gz.Write(System.Text.Encoding.UTF8.GetBytes(sql));

        foreach (var file in new[] { "names.sql", "names.sql.gz" })
        {
            var tab = Tab(dir, file);
            tab.beginParse();
            Assert.True(tab.parse(), tab.Error);
            var rows = tab.Items.Cast<FAvtorNameItem>().ToList();
            Assert.Equal(new[] { 1, 2 }, rows.Select(r => r.aid));
            Assert.Equal("", rows[0].MiddleName);
            Assert.Equal("Smith'John'", rows[0].Inp);
            Assert.Equal("a\\b", rows[1].FirstName);
            Assert.Equal("say \"hi\"", rows[1].MiddleName);
        }

        var missing = Tab(dir, "absent.sql");
        Assert.False(missing.parse());
        Assert.NotNull(missing.Error);
        Assert.Null(missing.Items);
    }
}
