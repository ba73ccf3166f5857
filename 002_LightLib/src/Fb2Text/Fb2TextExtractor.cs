/*
 * Converts an FB2 book read from a stream into one string of text with light HTML markup, or null
 * when any step fails. The constructor runs BuildText once and stores the result, which
 * GetExtractedText returns afterwards. BuildText loads the document and then writes the title
 * page, the main body title, an indented table of contents built by GetSectionTree, the main
 * body's epigraphs and sections, and then the remaining bodies. GetText dispatches each item by
 * its type to the Get* helpers, which call back into GetText for nested content; paragraph and
 * verse text is HTML-encoded on the way.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using Base.FB2Library;
using Base.FB2Library.Elements;
using Base.FB2Library.Elements.Poem;
using Base.FB2Library.Elements.Table;
using Base.FB2Library.HeaderItems;

namespace Fb2Text
{
	class Fb2TextExtractor
	{
		/// <summary>
		/// Holds the constructor's result; null means the stream could not be read, parsed or
		/// converted.
		/// </summary>
		private string m_extractedText;
		/// <summary>
		/// Set to true only while GetText converts a subtitle paragraph, and reset straight after
		/// that call.
		/// </summary>
		private bool m_isSubtitle;

		public string GetExtractedText()
		{
			return m_extractedText;
		}

		public void SetExtractedText(string text)
		{
			m_extractedText = text;
		}

		public Fb2TextExtractor(Stream stream)
		{
			try
			{
				// Any exception thrown in BuildText, such as one from a stream that cannot seek or
				// a book whose main body is null, ends here and leaves the stored text null.
				SetExtractedText(BuildText(stream));
			}
			catch
			{
				SetExtractedText(null);
			}
		}

		private string BuildText(Stream stream)
		{
			// Rewinds so the whole stream is parsed even if the caller has already read from it.
			stream.Seek(0, SeekOrigin.Begin);
			XDocument doc;
			try { doc = XDocHelper.GetFb2Document(stream); }
			catch (Exception) { return null; }
			FB2File fb2book = new FB2File();
			try
			{
				fb2book.Load(doc, false);
			}
			catch
			{
				return null;
			}
			BodyItem mainBody = fb2book.MainBody;
			var sb = new StringBuilder();
			var titlePage = GetTitlePage(fb2book.TitleInfo);
			AppendInSB(sb, titlePage);
			var mainBody_title = GetTitle(mainBody.Title);
			AppendInSB(sb, mainBody_title);
			// TextBuffer is a struct, so its builder is assigned before use and the buffer is
			// passed by ref so that every recursive GetSectionTree call appends to the same
			// contents.
			TextBuffer temp;
			temp.Text = new StringBuilder();
			foreach (var o in fb2book.MainBody.Sections)
			{
				GetSectionTree(o, 1, ref temp);
			}
			// The contents block is written only when more than one character was gathered, which
			// happens only if at least one section in the tree has a title.
			if (temp.Text.Length > 1)
			{
				sb.AppendLine();
				sb.AppendLine("<div class=\"PAGE_NEW\" id=\"table_of_contents\">");
				sb.AppendLine();
				// Trim removes the two-space indent of the first entry and the trailing line
				// break.
				sb.AppendLine(temp.Text.ToString().Trim());
				sb.AppendLine("</div>");
				sb.AppendLine();
			}
			var epigraph = GetEpigraphs(mainBody.Epigraphs);
			AppendInSB(sb, epigraph);
			var mainBody_section_text = GetText(mainBody.Sections.ToList<IFb2TextItem>());
			AppendInSB(sb, mainBody_section_text);
			// Starts at index 1, so Bodies[0] is not written by this loop; each later body gets a
			// blank line, then its title and sections.
			for (int i = 1; i < fb2book.Bodies.Count; i++)
			{
				sb.AppendLine();
				var body = fb2book.Bodies[i];
				var body_title = GetTitle(body.Title);
				AppendInSB(sb, body_title);
				var body_section_text = GetText(body.Sections.ToList<IFb2TextItem>());
				AppendInSB(sb, body_section_text);
			}
			string Retval;
			// One Replace pass does not catch a match formed by the text it has just joined: "<div
			// /><div /></div>" becomes "<div /></div>" and only reaches "</div>" on a second pass.
			// Each replacement shortens the text by seven characters, so an unchanged length means
			// no match is left.
			do
			{
				Retval = sb.Length.ToString();
				sb = sb.Replace("<div /></div>", "</div>");
			} while (sb.Length.ToString() != Retval);
			return sb.ToString();
		}
		/// <summary>
		/// Skips null or empty text and returns true only when something was appended;
		/// AppendLineInSB below does the same but also adds a line break.
		/// </summary>
		private bool AppendInSB(StringBuilder sb, string text)
		{
			if (string.IsNullOrEmpty(text))
				return false;
			sb.Append(text);
			return true;
		}
		private bool AppendLineInSB(StringBuilder sb, string text)
		{
			if (string.IsNullOrEmpty(text))
				return false;
			sb.AppendLine(text);
			return true;
		}
		private string GetTitlePage(ItemTitleInfo titleInfo)
		{
			if (titleInfo == null)
				return null;

			var sb = new StringBuilder();
			// The self-closing TITLE_PAGE marker is written only when the encoded book title is
			// non-empty.
			string title_to_add = WebUtility.HtmlEncode(titleInfo?.BookTitle?.Text);
			if (!string.IsNullOrEmpty(title_to_add))
				sb.Append("<div class=\"TITLE_PAGE\" />");
			AppendLineInSB(sb, title_to_add);
			string text_to_add = GetText(titleInfo?.Annotation?.Items);
			AppendLineInSB(sb, text_to_add);
			return sb.ToString();
		}

		private string GetText(System.Collections.Generic.List<IFb2TextItem> items_var)
		{
			if (items_var == null || items_var.Count == 0)
				return null;
			var sb = new StringBuilder();
			foreach (var item in items_var)
			{
				// Subtitles are tested first and end with continue, so the type tests that follow
				// do not handle the same item a second time; a blank line follows each subtitle.
				if (item is SubTitleItem)
				{
					m_isSubtitle = true;
					string text_to_add = GetParagraph(item as ParagraphItem);
					m_isSubtitle = false;
					AppendLineInSB(sb, text_to_add);
					sb.AppendLine();
					continue;
				}
				else if (item is ParagraphItem)
				{
					string text_to_add = GetParagraph(item as ParagraphItem);
					AppendLineInSB(sb, text_to_add);
				}
				if (item is StanzaItem)
				{
					string text_to_add = GetStanza(item as StanzaItem);
					AppendLineInSB(sb, text_to_add);
				}
				if (item is SectionItem)
				{
					string text_to_add = GetSection(item as SectionItem);
					AppendLineInSB(sb, text_to_add);
				}
				if (item is PoemItem)
				{
					string text_to_add = GetPoem(item as PoemItem);
					AppendLineInSB(sb, text_to_add);
				}
				// An empty-line item adds just a line break and no text.
				if (item is EmptyLineItem)
				{
					sb.AppendLine();
				}
				if (item is TableItem)
				{
					string text_to_add = GetTable(item as TableItem);
					AppendLineInSB(sb, text_to_add);
				}
				if (item is CiteItem)
				{
					string text_to_add = GetCite(item as CiteItem);
					AppendLineInSB(sb, text_to_add);
				}
			}
			return sb.ToString();
		}

		private string GetCite(CiteItem citeItem)
		{
			var sb = new StringBuilder();
			if (citeItem == null)
				return null;
			// The cite's items come first; when subtitles are present, an extra line break puts a
			// blank line between them and the items.
			string text_to_add = GetText(citeItem.Items);
			AppendLineInSB(sb, text_to_add);
			string text_to_add2 = GetParagraphs(citeItem.Subtitles);
			if (!string.IsNullOrEmpty(text_to_add2))
				sb.Append(Environment.NewLine);
			AppendLineInSB(sb, text_to_add2);
			return sb.ToString();
		}
		private string GetPoem(PoemItem poemItem)
		{
			if (poemItem == null)
				return null;
			var sb = new StringBuilder();
			// GetTitle adds a leading line break, so the text inside the strong tag starts on a
			// new line.
			var textToAddWithTag = GetTitle(poemItem.Title);
			if (textToAddWithTag != null)
			{
				sb.AppendLine();
				sb.AppendLine(string.Format("<strong>{0}</strong>", textToAddWithTag));
			}
			string textTitle = GetEpigraphs(poemItem.Epigraphs);
			if (!string.IsNullOrEmpty(textTitle))
			{
				sb.AppendLine(textTitle);
			}
			string textText = GetText(poemItem.Items);
			if (!string.IsNullOrEmpty(textText))
			{
				sb.AppendLine(textText);
			}
			string text_to_add1 = GetParagraphs(poemItem.Subtitles.ToList());
			if (!string.IsNullOrEmpty(text_to_add1))
			{
				sb.AppendLine(text_to_add1);
			}
			return sb.ToString();
		}

		private string GetParagraphs(System.Collections.Generic.List<ParagraphItem> paragraphsItem)
		{
			if (paragraphsItem == null || paragraphsItem.Count == 0)
				return null;
			var sb = new StringBuilder();
			foreach (var paragraphItem in paragraphsItem)
			{
				// AppendLine with a null paragraph still writes a line break, so an empty
				// paragraph becomes a blank line.
				sb.AppendLine(GetParagraph(paragraphItem));
			}
			return sb.ToString();
		}

		private string GetSection(SectionItem sectionItem)
		{
			var sb = new StringBuilder();
			if (sectionItem == null)
				return null;

			// Title, epigraphs and items each go on their own line, and empty parts are skipped;
			// GetText calls this method for nested sections, so the two recurse together.
			string text_to_add = GetTitle(sectionItem.Title);
			AppendLineInSB(sb, text_to_add);

			string text_to_add2 = GetEpigraphs(sectionItem.Epigraphs);
			AppendLineInSB(sb, text_to_add2);

			string text_to_add3 = GetText(sectionItem.Items);
			AppendLineInSB(sb, text_to_add3);
			return sb.ToString();
		}

		private string GetTitle(TitleItem titleItem, bool usenewline = true)
		{
			// Returns null rather than an empty string, which lets GetPoem skip its strong tag
			// when there is no title.
			if (titleItem == null || titleItem.Items == null || titleItem.Items.Count == 0)
			{
				return null;
			}

			string strText = GetText(titleItem.Items);

			if (usenewline && !string.IsNullOrEmpty(strText))
			{
				strText = strText.Insert(0, Environment.NewLine);
			}
			return strText;
		}
		private string GetStanza(StanzaItem stanzaItem)
		{
			var sb = new StringBuilder();
			if (stanzaItem == null)
				return null;
			string text_to_add = GetParagraph(stanzaItem.SubTitle);
			if (text_to_add != null)
			{
				sb.AppendLine(text_to_add);
			}
			// Each verse line is encoded and written on its own line, after the optional subtitle.
			foreach (var verse in stanzaItem.Verses)
			{
				foreach (var line in verse.Items)
				{
					sb.AppendLine(WebUtility.HtmlEncode(line.ToString()));
				}
			}
			return sb.ToString();
		}

		private string GetEpigraphs(System.Collections.Generic.IEnumerable<EpigraphItem> epigraphItems)
		{
			if (epigraphItems == null)
				return null;

			var sb = new StringBuilder();
			foreach (var e in epigraphItems)
			{
				// Writes the epigraph text and then its authors; a missing part still leaves a
				// line break, and an empty list yields an empty string.
				sb.AppendLine(GetText(e.Items));
				sb.AppendLine(GetText(e.TextAuthors));
			}
			return sb.ToString();
		}

		private string GetParagraph(ParagraphItem paragraph)
		{
			if (paragraph == null || paragraph.Items == null || paragraph.Items.Count == 0)
				return null;
			var sb = new StringBuilder();
			sb.Append("<p>");
			foreach (var styleItem in paragraph.Items)
			{
				// Inline images are left out, so a paragraph holding only images yields just the
				// opening tag.
				if (!(styleItem is InlineImageItem))
				{
					sb.Append(WebUtility.HtmlEncode(styleItem?.ToString()));
				}
			}
			return sb.ToString();
		}

		[StructLayout(LayoutKind.Auto)]
		private struct TextBuffer
		{
			public StringBuilder Text;
		}

		private string GetTable(TableItem table)
		{
			var sb = new StringBuilder();
			if (table == null)
				return null;
			sb.Append("<table>");
			foreach (var tableRow in table.Items)
			{
				sb.Append("<tr>");
				foreach (var tableCell in tableRow.Items)
				{
					// With an align of none and a valign of top, the attribute string passed below
					// is "valign=\"top\" " followed by an empty alignment.
					string alignmenttype;
					switch (tableCell.Align)
					{
						case TableHorisontalAlignType.left:
							alignmenttype = "align=\"left\"";
							break;
						case TableHorisontalAlignType.center:
							alignmenttype = "align=\"center\"";
							break;
						case TableHorisontalAlignType.right:
							alignmenttype = "align=\"right\"";
							break;
						case TableHorisontalAlignType.none:
						default:
							alignmenttype = String.Empty;
							break;
					}
					string aligntype;
					switch (tableCell.VAlign)
					{
						case TableVerticalAlignType.top:
							aligntype = "valign=\"top\"";
							break;
						case TableVerticalAlignType.middle:
							aligntype = "valign=\"middle\"";
							break;
						case TableVerticalAlignType.bottom:
							aligntype = "valign=\"bottom\"";
							break;
						default:
							aligntype = String.Empty;
							break;
					}
					// Header cells use th and all other cells use td; the cell content goes
					// through GetText, so it can hold paragraphs, poems or nested tables.
					string celltype = tableCell.IsHeaderCell ? "th" : "td";
					sb.Append(Utils.TagToTag(celltype, GetText(tableCell.Items), aligntype + " " + alignmenttype));
				}
				sb.Append("</tr>");
			}
			sb.Append("</table>");
			return sb.ToString();
		}

		internal static bool HasNestedTitle(SectionItem section)
		{
			// Searches depth first and returns as soon as this section or any descendant has a
			// title.
			if (section.Title != null)
				return true;
			foreach (var subSection in section.Sections)
			{
				if (HasNestedTitle(subSection))
					return true;
			}
			return false;
		}

		private static void GetSectionTree(SectionItem section, int level, ref TextBuffer content)
		{
			// A subtree with no titles at all is left out of the contents, while a section without
			// a title that has titled descendants shows as "Unknown section".
			if (!HasNestedTitle(section))
				return;
			// Indents two spaces per level, so top-level sections get two spaces and their
			// children four.
			content.Text.Append(new string(' ', level * 2));
			if (section.Title == null)
			{
				content.Text.AppendLine("Unknown section");
			}
			else
			{
				// Titles go into markup, so the ampersand is escaped first; escaping it after the
				// angle brackets would turn "&lt;" into "&amp;lt;".
				content.Text.AppendLine(section.Title.ToString().Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
			}
			foreach (var subSection in section.Sections)
			{
				GetSectionTree(subSection, level + 1, ref content);
			}
		}
	}
}
