using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Base.EpubSharp;
using Base.FB2Library;
using Base.FB2Library.Elements;
using Base.FB2Library.Elements.Poem;
using Base.FB2Library.Elements.Table;
using Xunit;

public class StubsTests {
	[Fact]
	public void Fb2BookReadsAsTextExtractorWalksIt() {
		var doc = XDocument.Parse(@"<FictionBook xmlns='http://www.gribuser.ru/xml/fictionbook/2.0'>
<description><title-info><author><first-name>Ivan</first-name><last-name>Petrov</last-name></author>
<book-title>Book</book-title><annotation><p>About</p></annotation></title-info></description>
<body><section><title><p>One</p></title><p>Hi <emphasis>there</emphasis></p>
<poem><stanza><v>Line <strong>a</strong></v><v>Line b</v></stanza><text-author>Poet</text-author></poem>
<table><tr><th align='center'>H</th><td>C</td></tr></table><section><p>Inner</p></section></section></body>
<body name='notes'><section><p>Note</p></section></body></FictionBook>");
		var fb2 = new FB2File();
		fb2.Load(doc, false);
		Assert.Equal("Book", fb2.TitleInfo.BookTitle.Text);
		Assert.Equal("Petrov Ivan", fb2.TitleInfo.Authors[0].ToString());
		Assert.Equal("<p>About</p>", (string)fb2.TitleInfo.Annotation);
		Assert.Equal(2, fb2.Bodies.Count);
		var section = fb2.MainBody.Sections[0];
		Assert.Equal("One", section.Title.ToString());
		Assert.Equal("Hi there", section.Items[0].ToString());
		var poem = (PoemItem)section.Items[1];
		Assert.Equal(new[] { "Line a", "Line b" }, ((StanzaItem)poem.Items[0]).Verses.Select(v => string.Concat(v.Items)));
		Assert.Equal("Poet", poem.Subtitles[0].ToString());
		var cell = ((TableItem)section.Items[2]).Items[0].Items[0];
		Assert.True(cell.IsHeaderCell);
		Assert.Equal(TableHorisontalAlignType.center, cell.Align);
		// The nested section is both content (in order) and a subsection for the contents.
		Assert.Same(section.Items[3], section.Sections[0]);
		// A header-only read leaves the bodies out.
		var header = new FB2File();
		header.ReadInformation(doc, true);
		Assert.Equal("Book", header.titleInfo.BookTitle.Text);
		Assert.Null(header.MainBody);
	}

	[Fact]
	public void EpubMetaReadsOpfAndLeavesBadStreamWithoutBook() {
		var ms = new MemoryStream();
		using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
			void Add(string name, string text) {
				using var w = new StreamWriter(zip.CreateEntry(name).Open());
				w.Write(text);
			}
			Add("mimetype", "application/epub+zip");
			Add("META-INF/container.xml", "<container version='1.0' xmlns='urn:oasis:names:tc:opendocument:xmlns:container'><rootfiles><rootfile full-path='OPS/book.opf' media-type='application/oebps-package+xml'/></rootfiles></container>");
			Add("OPS/book.opf", "<package xmlns='http://www.idpf.org/2007/opf' xmlns:opf='http://www.idpf.org/2007/opf' version='2.0' unique-identifier='uid'>"
				+ "<metadata xmlns:dc='http://purl.org/dc/elements/1.1/'><dc:title>Epub Book</dc:title><dc:creator opf:role='aut' opf:file-as='Doe, John'>John Doe</dc:creator>"
				+ "<dc:identifier opf:scheme='ISBN'>111</dc:identifier><dc:identifier id='uid'>urn:x</dc:identifier><dc:language>en</dc:language><dc:subject>sf</dc:subject><meta name='cover' content='c1'/></metadata>"
				+ "<manifest><item id='t' href='t.html' media-type='application/xhtml+xml'/></manifest><spine><itemref idref='t'/></spine></package>");
		}
		ms.Position = 0;
		var epub = new EpubMeta(ms, "book.epub");
		Assert.Equal("Epub Book", epub.Title);
		Assert.Equal("John Doe", epub.Author);
		Assert.Equal("urn:x", epub.Identifier);
		var meta = epub.Book.Format.Opf.Metadata;
		Assert.Equal("Doe, John", meta.Creators[0].FileAs);
		Assert.Equal("ISBN", meta.Identifiers[0].Scheme);
		Assert.Equal("sf", meta.Subjects.Single());
		Assert.Equal("c1", meta.UnknownMetas.Single(m => m.Name == "cover").Content);
		Assert.True(ms.CanRead);
		Assert.Null(new EpubMeta(new MemoryStream(new byte[] { 1, 2, 3 }), "bad.epub").Book);
	}
}
