/*
 * Tests how previews are built for several kinds of input: an FB2 inside a zip library, an editor
 * fragment read from a stream, a plain non-FB2 file, a truncated FB2, a description file beside a
 * non-FB2 book, and a valid and a broken EPUB. The Zip helper builds each fixture in its own
 * temporary folder. Each test then checks the preview's status, its annotation text and whether
 * that text is HTML, its contents tree and its images.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Base;
using Xunit;

public class PreviewTests
{
    /// <summary>
    /// The cover binary in the FB2 fixture is the Base64 of this array, so the cover's decoded data
    /// can be compared with it byte for byte.
    /// </summary>
    static readonly byte[] png = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

    /// <summary>
    /// Two annotation paragraphs are expected to come back joined by a newline, as "One\nTwo". The
    /// section Part with the one chapter inside it gives a contents tree of one item with one
    /// child. There are two image references, but only the coverpage one is expected among the
    /// images.
    /// </summary>
    static string Fb2 => "<FictionBook xmlns='http://www.gribuser.ru/xml/fictionbook/2.0' xmlns:l='http://www.w3.org/1999/xlink'>" +
        "<description><title-info><coverpage><image l:href='#c.png'/></coverpage><annotation><p>One</p><p>Two</p></annotation></title-info></description>" +
        "<body><section><title><p>Part</p></title><section><title><p>Ch 1</p></title><p>x<image l:href='#i.png'/></p></section></section></body>" +
        "<binary id='c.png' content-type='image/png'>" + Convert.ToBase64String(png) + "</binary>" +
        "<binary id='i.png' content-type='image/png'>AAAA</binary></FictionBook>";

    /// <summary>
    /// Each call creates a fresh temporary subdirectory, so archives from different tests never
    /// share a folder. The returned string is used as the archive's path.
    /// </summary>
    static string Zip(string file, params (string name, string text)[] entries) =>
        BaseTests.Zip(Path.Combine(Directory.CreateTempSubdirectory().FullName, file), entries.Select(e => (e.name, BaseTests.Bytes(e.text))).ToArray());

    [Fact]
    public void Fb2PreviewHasAnnotationContentsAndCover()
    {
        var lib = Zip("lib.zip", ("a/b.fb2", Fb2));
        // The entry inside the archive is addressed by appending its inner path, with backslashes,
        // to the archive path.
        string name = lib + "\\a\\b.fb2";
        var p = Adapter.getPreview(ref name);
        Assert.Equal(LOADSTATUS.OK, p.Status);
        Assert.Equal("One\nTwo", p.Anno);
        Assert.False(p.IsAnnoHtml);
        Assert.Equal("Part", p.ContentList.Single().Title);
        Assert.Equal("Ch 1", p.ContentList[0].Items.Single().Title);
        // Both image references are counted here, while Images holds only the cover.
        Assert.Equal(2, p.Pictures.Count);
        var cover = p.Images.Single();
        Assert.Equal(("c.png", ".png"), (cover.Text, cover.Extension));
        Assert.Equal(png, cover.Data);
    }

    [Fact]
    public void EditorFragmentReadsHtmlAnnotationAndIndentedContents()
    {
        // The annotation is escaped HTML held in an attribute. The body lines nest by leading
        // spaces: B is one level under A, C is under B, and D is back at the top, so the top level
        // is A and D, and C sits at A, B, C.
        string frag = "<FictionBook><description><title-info><annotation html='&lt;b&gt;A&lt;/b&gt;'/></title-info></description>" +
            "<body anno='true'>\nA\n B\n  C\nD\n</body></FictionBook>";
        string name = "type.fb2";
        var p = FlowFb2.getPreview(ref name, new MemoryStream(Encoding.UTF8.GetBytes(frag)));
        Assert.True(p.IsAnnoHtml);
        Assert.Equal("<b>A</b>", p.Anno);
        Assert.Equal(new[] { "A", "D" }, p.ContentList.Select(c => c.Title));
        Assert.Equal("C", p.ContentList[0].Items[0].Items[0].Title);
        // Here the second line jumps two spaces straight after an unindented line, unlike the
        // fragment's one-space steps, and null is expected.
        Assert.Null(Fb2BookInfo.readAnnoContent("A\n  B"));
    }

    [Fact]
    public void PlainFileAndBrokenFb2()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        string name = Path.Combine(dir, "a.pdf");
        // Five zero bytes, so the message is expected to give the file name and a size of 5.
        File.WriteAllBytes(name, new byte[5]);
        var p = Adapter.getPreview(ref name);
        Assert.Equal(LOADSTATUS.OK, p.Status);
        Assert.Equal("a.pdf, 5 байт", p.Message);
        Assert.Null(p.Anno);

        name = "b.fb2";
        // Only the opening root tag is supplied. The error message is compared with name after the
        // call, because name is passed by ref.
        p = new PreviewBase(ref name, new MemoryStream(Encoding.UTF8.GetBytes("<FictionBook>")));
        Assert.Equal(LOADSTATUS.ERROR, p.Status);
        Assert.Equal(p.ErrorMessage, name);
    }

    [Fact]
    public void DescriptionFileDescribesBookThatIsNoFb2()
    {
        // The .fbd entry shares the PDF's base name and carries the FB2 fixture as its content.
        var lib = Zip("lib.zip", ("a.pdf", "%PDF-"), ("a.fbd", Fb2));
        var rec = new FileRec(lib + "\\a.pdf");
        Assert.True(rec.HasFbd);
        Assert.Null(rec.BookStream);
        rec.SetOption(RecOpt.notFB2);
        var p = new PreviewBase(ref rec.previewMessage, rec.XMLError);
        Assert.Equal("One\nTwo", p.Anno);
        rec.setFilter(RecOpt.fb2);
        // The fixture is all ASCII, so its character count equals the exported byte length.
        Assert.Equal(Fb2.Length, rec.getExportOrDecodeStream().Length);
        rec.setFilter(RecOpt.ann);
        // Five is the length of the PDF entry's text, "%PDF-".
        Assert.Equal(5, rec.getExportOrDecodeStream().Length);
    }

    [Fact]
    public void EpubPreviewHasItsDescriptionAndABrokenOneAnError()
    {
        var book = Zip("a.epub",
                ("mimetype", "application/epub+zip"),
                ("META-INF/container.xml", "<container version='1.0' xmlns='urn:oasis:names:tc:opendocument:xmlns:container'><rootfiles><rootfile full-path='OPS/book.opf' media-type='application/oebps-package+xml'/></rootfiles></container>"),
                ("OPS/book.opf", "<package xmlns='http://www.idpf.org/2007/opf' version='2.0' unique-identifier='uid'><metadata xmlns:dc='http://purl.org/dc/elements/1.1/'>" +
                    "<dc:title>Epub Book</dc:title><dc:identifier id='uid'>urn:x</dc:identifier><dc:description>&lt;p&gt;About&lt;/p&gt;</dc:description></metadata>" +
                    "<manifest><item id='t' href='t.html' media-type='application/xhtml+xml'/></manifest><spine><itemref idref='t'/></spine></package>"),
                ("OPS/t.html", "<html><body><p>x</p></body></html>"));
        var p = Adapter.getPreview(ref book);
        Assert.Equal(LOADSTATUS.OK, p.Status);
        Assert.Equal("<p>About</p>", p.Anno);
        Assert.True(p.IsAnnoHtml);

        // Three bytes that are not a zip archive, written beside the valid EPUB.
        string bad = Path.Combine(Path.GetDirectoryName(book), "b.epub");
        File.WriteAllBytes(bad, new byte[] { 1, 2, 3 });
        Assert.Equal(LOADSTATUS.ERROR, Adapter.getPreview(ref bad).Status);
    }
}
