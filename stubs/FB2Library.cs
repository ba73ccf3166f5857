// Stands in for the FB2 object model that the missing assembly "base" carried as Base.FB2Library
// (Elements, Elements.Poem, Elements.Table, HeaderItems), which no package registry serves. It parses an
// FB2 document (XDocument) into the objects that Fb2TextExtractor and InfoMode read. Elements are matched
// by local name, so a document with or without the FB2 namespace reads the same.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Base.FB2Library.Elements;
using Base.FB2Library.Elements.Poem;
using Base.FB2Library.Elements.Table;
using Base.FB2Library.HeaderItems;

namespace Base.FB2Library {
	public class FB2File {
		public ItemTitleInfo titleInfo, srcTitleInfo;
		public ItemPublishInfo publishInfo;
		public ItemDocumentInfo documentInfo;
		public List<ItemCustomInfo> customInfo;
		public List<BodyItem> Bodies { get; private set; } = new List<BodyItem>();
		public ItemTitleInfo TitleInfo => titleInfo;
		public BodyItem MainBody => Bodies.FirstOrDefault();

		public void Load(XDocument doc, bool headerOnly) => ReadInformation(doc, headerOnly);

		// Reads the description; the bodies too unless headerOnly.
		public void ReadInformation(XDocument doc, bool headerOnly) {
			var desc = Fb2.Kid(doc.Root, "description");
			if (desc != null) {
				titleInfo = Fb2.Make(Fb2.Kid(desc, "title-info"), x => new ItemTitleInfo(x));
				srcTitleInfo = Fb2.Make(Fb2.Kid(desc, "src-title-info"), x => new ItemTitleInfo(x));
				publishInfo = Fb2.Make(Fb2.Kid(desc, "publish-info"), x => new ItemPublishInfo(x));
				documentInfo = Fb2.Make(Fb2.Kid(desc, "document-info"), x => new ItemDocumentInfo(x));
				customInfo = Fb2.Kids(desc, "custom-info").Select(x => new ItemCustomInfo(x)).ToList();
			}
			if (!headerOnly)
				Bodies = Fb2.Kids(doc.Root, "body").Select(x => new BodyItem(x)).ToList();
		}
	}

	static class Fb2 {
		internal static IEnumerable<XElement> Kids(XElement e, string name) => e.Elements().Where(x => x.Name.LocalName == name);
		internal static XElement Kid(XElement e, string name) => Kids(e, name).FirstOrDefault();
		internal static T Make<T>(XElement e, Func<XElement, T> make) where T : class => e == null ? null : make(e);
		internal static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
		internal static TextFieldType Text(XElement e, string name) => Make(Kid(e, name), x => new TextFieldType(x.Value));
		internal static List<ParagraphItem> Paragraphs(XElement e, string name) => Kids(e, name).Select(x => new ParagraphItem(x)).ToList();

		// The text items among the children, in document order; titles, epigraphs, images and
		// text-authors are read by their owners.
		internal static List<IFb2TextItem> Items(XElement e) {
			var list = new List<IFb2TextItem>();
			foreach (var x in e.Elements()) {
				switch (x.Name.LocalName) {
					case "p": list.Add(new ParagraphItem(x)); break;
					case "subtitle": list.Add(new SubTitleItem(x)); break;
					case "empty-line": list.Add(new EmptyLineItem()); break;
					case "section": list.Add(new SectionItem(x)); break;
					case "poem": list.Add(new PoemItem(x)); break;
					case "stanza": list.Add(new StanzaItem(x)); break;
					case "cite": list.Add(new CiteItem(x)); break;
					case "table": list.Add(new TableItem(x)); break;
				}
			}
			return list;
		}
	}
}

namespace Base.FB2Library.Elements {
	public interface IFb2TextItem { }

	public class TextFieldType {
		public string Text { get; }
		public TextFieldType(string text) { Text = text; }
		public override string ToString() => Text;
	}

	// A run of inline text (styles are not kept); inline images split the runs.
	public class StyleItem {
		internal string Text;
		public override string ToString() => Text;
	}

	public class InlineImageItem : StyleItem { }

	public class ParagraphItem : IFb2TextItem {
		public List<StyleItem> Items { get; } = new List<StyleItem>();
		internal ParagraphItem(XElement e) {
			foreach (var n in e.Nodes()) {
				var x = n as XElement;
				if (x?.Name.LocalName == "image") {
					Items.Add(new InlineImageItem());
					continue;
				}
				string text = x != null ? x.Value : (n as XText)?.Value;
				if (text == null)
					continue;
				var last = Items.LastOrDefault();
				if (last == null || last is InlineImageItem)
					Items.Add(new StyleItem { Text = text });
				else
					last.Text += text;
			}
		}
		public override string ToString() => string.Concat(Items);
	}

	public class SubTitleItem : ParagraphItem {
		internal SubTitleItem(XElement e) : base(e) { }
	}

	public class EmptyLineItem : IFb2TextItem { }

	public class TitleItem {
		public List<IFb2TextItem> Items { get; }
		internal TitleItem(XElement e) { Items = Fb2.Items(e); }
		public override string ToString() => string.Join(" ", Items.OfType<ParagraphItem>());
	}

	public class EpigraphItem {
		public List<IFb2TextItem> Items { get; }
		public List<IFb2TextItem> TextAuthors { get; }
		internal EpigraphItem(XElement e) {
			Items = Fb2.Items(e);
			TextAuthors = Fb2.Paragraphs(e, "text-author").ToList<IFb2TextItem>();
		}
	}

	public class CiteItem : IFb2TextItem {
		public List<IFb2TextItem> Items { get; }
		// The text-author lines that close the cite.
		public List<ParagraphItem> Subtitles { get; }
		internal CiteItem(XElement e) {
			Items = Fb2.Items(e);
			Subtitles = Fb2.Paragraphs(e, "text-author");
		}
	}

	public class SectionItem : IFb2TextItem {
		public TitleItem Title { get; }
		public List<EpigraphItem> Epigraphs { get; }
		// The content in document order, nested sections included.
		public List<IFb2TextItem> Items { get; }
		public List<SectionItem> Sections { get; }
		internal SectionItem(XElement e) {
			Title = Fb2.Make(Fb2.Kid(e, "title"), x => new TitleItem(x));
			Epigraphs = Fb2.Kids(e, "epigraph").Select(x => new EpigraphItem(x)).ToList();
			Items = Fb2.Items(e);
			Sections = Items.OfType<SectionItem>().ToList();
		}
	}

	public class BodyItem {
		public TitleItem Title { get; }
		public List<EpigraphItem> Epigraphs { get; }
		public List<SectionItem> Sections { get; }
		internal BodyItem(XElement e) {
			Title = Fb2.Make(Fb2.Kid(e, "title"), x => new TitleItem(x));
			Epigraphs = Fb2.Kids(e, "epigraph").Select(x => new EpigraphItem(x)).ToList();
			Sections = Fb2.Kids(e, "section").Select(x => new SectionItem(x)).ToList();
		}
	}

	// Read as its items, and as text ("<p>..</p>" per paragraph) where a string is wanted.
	public class AnnotationItem {
		public List<IFb2TextItem> Items { get; }
		internal AnnotationItem(XElement e) { Items = Fb2.Items(e); }
		public override string ToString() => string.Concat(Items.OfType<ParagraphItem>().Select(p => "<p>" + p + "</p>"));
		public static implicit operator string(AnnotationItem a) => a?.ToString();
	}
}

namespace Base.FB2Library.Elements.Poem {
	public class PoemItem : IFb2TextItem {
		public TitleItem Title { get; }
		public List<EpigraphItem> Epigraphs { get; }
		public List<IFb2TextItem> Items { get; }
		// The text-author lines that close the poem.
		public List<ParagraphItem> Subtitles { get; }
		internal PoemItem(XElement e) {
			Title = Fb2.Make(Fb2.Kid(e, "title"), x => new TitleItem(x));
			Epigraphs = Fb2.Kids(e, "epigraph").Select(x => new EpigraphItem(x)).ToList();
			Items = Fb2.Items(e);
			Subtitles = Fb2.Paragraphs(e, "text-author");
		}
	}

	public class StanzaItem : IFb2TextItem {
		public ParagraphItem SubTitle { get; }
		// One verse per line (v).
		public List<ParagraphItem> Verses { get; }
		internal StanzaItem(XElement e) {
			SubTitle = Fb2.Make(Fb2.Kid(e, "subtitle"), x => new SubTitleItem(x));
			Verses = Fb2.Paragraphs(e, "v");
		}
	}
}

namespace Base.FB2Library.Elements.Table {
	public enum TableHorisontalAlignType { none, left, center, right }
	public enum TableVerticalAlignType { top, middle, bottom }

	public class TableItem : IFb2TextItem {
		public List<TableRowItem> Items { get; }
		internal TableItem(XElement e) { Items = Fb2.Kids(e, "tr").Select(x => new TableRowItem(x)).ToList(); }
	}

	public class TableRowItem {
		public List<TableCellItem> Items { get; }
		internal TableRowItem(XElement e) {
			Items = e.Elements().Where(x => x.Name.LocalName == "td" || x.Name.LocalName == "th").Select(x => new TableCellItem(x)).ToList();
		}
	}

	public class TableCellItem {
		public bool IsHeaderCell { get; }
		public TableHorisontalAlignType Align { get; }
		public TableVerticalAlignType VAlign { get; }
		// The cell's inline content as one paragraph.
		public List<IFb2TextItem> Items { get; }
		internal TableCellItem(XElement e) {
			IsHeaderCell = e.Name.LocalName == "th";
			Enum.TryParse(Fb2.Attr(e, "align"), out TableHorisontalAlignType align);
			Enum.TryParse(Fb2.Attr(e, "valign"), out TableVerticalAlignType valign);
			Align = align;
			VAlign = valign;
			Items = new List<IFb2TextItem> { new ParagraphItem(e) };
		}
	}
}

namespace Base.FB2Library.HeaderItems {
	public class AuthorType {
		public TextFieldType FirstName { get; }
		public TextFieldType MiddleName { get; }
		public TextFieldType LastName { get; }
		public TextFieldType NickName { get; }
		public TextFieldType Email { get; }
		internal AuthorType(XElement e) {
			FirstName = Fb2.Text(e, "first-name");
			MiddleName = Fb2.Text(e, "middle-name");
			LastName = Fb2.Text(e, "last-name");
			NickName = Fb2.Text(e, "nickname");
			Email = Fb2.Text(e, "email");
		}
		// "Last First Middle"; the nickname when no name part is given.
		public override string ToString() {
			var name = string.Join(" ", new[] { LastName, FirstName, MiddleName }.Where(t => !string.IsNullOrWhiteSpace(t?.Text)).Select(t => t.Text.Trim()));
			return name.Length > 0 ? name : NickName?.Text;
		}
	}

	public class TitleGenreType {
		public string Genre { get; }
		internal TitleGenreType(XElement e) { Genre = e.Value.Trim(); }
	}

	public class SequenceType {
		public string Name { get; }
		public int? Number { get; }
		internal SequenceType(XElement e) {
			Name = Fb2.Attr(e, "name");
			if (int.TryParse(Fb2.Attr(e, "number"), out int n))
				Number = n;
		}
	}

	public class DateItem {
		public string Text { get; }
		// The value attribute, else the text, read as a date.
		public DateTime DateValue { get; }
		internal DateItem(XElement e) {
			Text = e.Value;
			DateTime.TryParse(Fb2.Attr(e, "value") ?? Text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value);
			DateValue = value;
		}
	}

	public class ItemTitleInfo {
		public List<TitleGenreType> Genres { get; }
		public List<AuthorType> Authors { get; }
		public TextFieldType BookTitle { get; }
		public AnnotationItem Annotation { get; }
		public TextFieldType Keywords { get; }
		public DateItem Date { get; }
		public string Language { get; }
		public List<AuthorType> Translators { get; }
		public List<SequenceType> Sequences { get; }
		internal ItemTitleInfo(XElement e) {
			Genres = Fb2.Kids(e, "genre").Select(x => new TitleGenreType(x)).ToList();
			Authors = Fb2.Kids(e, "author").Select(x => new AuthorType(x)).ToList();
			BookTitle = Fb2.Text(e, "book-title");
			Annotation = Fb2.Make(Fb2.Kid(e, "annotation"), x => new AnnotationItem(x));
			Keywords = Fb2.Text(e, "keywords");
			Date = Fb2.Make(Fb2.Kid(e, "date"), x => new DateItem(x));
			Language = Fb2.Kid(e, "lang")?.Value;
			Translators = Fb2.Kids(e, "translator").Select(x => new AuthorType(x)).ToList();
			Sequences = Fb2.Kids(e, "sequence").Select(x => new SequenceType(x)).ToList();
		}
	}

	public class ItemPublishInfo {
		public TextFieldType BookTitle { get; }
		public TextFieldType Publisher { get; }
		public TextFieldType City { get; }
		public int? Year { get; }
		public TextFieldType ISBN { get; }
		public List<SequenceType> Sequences { get; }
		internal ItemPublishInfo(XElement e) {
			BookTitle = Fb2.Text(e, "book-name");
			Publisher = Fb2.Text(e, "publisher");
			City = Fb2.Text(e, "city");
			if (int.TryParse(Fb2.Kid(e, "year")?.Value, out int year))
				Year = year;
			ISBN = Fb2.Text(e, "isbn");
			Sequences = Fb2.Kids(e, "sequence").Select(x => new SequenceType(x)).ToList();
		}
	}

	public class ItemDocumentInfo {
		public List<AuthorType> Authors { get; }
		public TextFieldType ProgramUsed { get; }
		public DateItem Date { get; }
		public List<string> SourceURLs { get; }
		public TextFieldType SourceOCR { get; }
		public string Id { get; }
		public float? Version { get; }
		public AnnotationItem History { get; }
		public List<AuthorType> Publishers { get; }
		internal ItemDocumentInfo(XElement e) {
			Authors = Fb2.Kids(e, "author").Select(x => new AuthorType(x)).ToList();
			ProgramUsed = Fb2.Text(e, "program-used");
			Date = Fb2.Make(Fb2.Kid(e, "date"), x => new DateItem(x));
			SourceURLs = Fb2.Kids(e, "src-url").Select(x => x.Value).ToList();
			SourceOCR = Fb2.Text(e, "src-ocr");
			Id = Fb2.Kid(e, "id")?.Value;
			if (float.TryParse(Fb2.Kid(e, "version")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float version))
				Version = version;
			History = Fb2.Make(Fb2.Kid(e, "history"), x => new AnnotationItem(x));
			Publishers = Fb2.Kids(e, "publisher").Select(x => new AuthorType(x)).ToList();
		}
	}

	public class ItemCustomInfo {
		public string InfoType { get; }
		public string Text { get; }
		internal ItemCustomInfo(XElement e) {
			InfoType = Fb2.Attr(e, "info-type");
			Text = e.Value;
		}
	}
}
