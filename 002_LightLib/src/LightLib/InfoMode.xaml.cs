/*
 * Shows a book's metadata as rows of a data grid, driven by messages from MessageRouter. A
 * selection message keeps the book only when it is FB2, EPUB or has an fbd record, and showing the
 * mode opens the record's stream and fills infoList. LoadFB2 parses the FB2 header and hands it to
 * fbi, while LoadEPUB reads EPUB metadata; with an fbd record its rows come first. Both loaders
 * build a local row list and append it to the rows already in infoList by assigning a new list.
 * Grid row events expand details for rows that carry a Header and recolor selected rows.
 */
using Base;
using Base.FB2Library;
using Base.FB2Library.Elements;
using Base.FB2Library.HeaderItems;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using Base.EpubSharp;
using Base.EpubSharp.Format;
using Formatting;
using MessageBus;
using SettingsStore;

namespace LightLib {
	public partial class InfoMode : UserControl, ILinker {

		/// <summary>
		/// Null when nothing loadable is selected; the CanExecute message reports exactly whether
		/// this is set.
		/// </summary>
		public static readonly DependencyProperty BookProperty = DependencyProperty.Register("Book", typeof(BookItem), typeof(InfoMode), new PropertyMetadata(null));
		/// <summary>
		/// The loaders always assign a new list instead of adding to the current one, because
		/// setting the same list reference again would not count as a property change.
		/// </summary>
		public static readonly DependencyProperty infoListProperty = DependencyProperty.Register("infoList", typeof(List<object>), typeof(InfoMode), new PropertyMetadata(null));
		/// <summary>
		/// Its IsChecked is kept in step with this control's visibility by Book_VisibleChanged.
		/// </summary>
		LinkCommand linker = Application.Current.FindResource("infomode") as LinkCommand;
		/// <summary>
		/// Set when the mode opens and read later by fbi for the file path row; LoadEPUB uses the
		/// record passed to it instead.
		/// </summary>
		Base.FileRec fileRec;
		public InfoMode() {
			MessageRouter.Register(this);
			InitializeComponent();
			this.RegisterPropertyChanged(Book_VisibleChanged, UserControl.VisibilityProperty);	
		}

		/// <summary>
		/// Runs on every visibility change, whatever caused it, so the linked command shows as
		/// checked exactly while the panel is visible.
		/// </summary>
		void Book_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			linker.IsChecked = (Visibility == Visibility.Visible) ? true : false;
		}

		public void MsgListener(Message msg) {
			switch (msg.action) {
				// A null or unsupported selection clears Book, which makes CanExecute answer
				// false.
				case actType.selected:
					if (msg.data == dataType.Book) {
						BookItem book = msg.param as BookItem;
						if (book != null && (book.IsFB2 || book.IsEPUB || book.HasFbd))
							Book = book;
						else
							Book = null;
					}
					break;
				case actType.CanExecute:
					if (msg.data == dataType.InfoMode) {
						msg.result = Book != null;
					}
					break;
				case actType.Modes:
					if (msg.data == dataType.InfoMode) {
						// Already visible means already loaded, so the book is not read a second
						// time.
						if (Visibility == Visibility.Visible)
							break;
						Visibility = Visibility.Visible;
						// The loaders append to whatever infoList holds, so it is emptied first to
						// drop the previous book's rows.
						infoList = null;
						AppSettings.GetChangedCallback().Invoke();
						fileRec = Book.bookRecord.getFileRec(false);
						fileRec.setFilter(Base.RecOpt.fb2);
						Base.RecordInfo recordInfo = new Base.RecordInfo(fileRec);
						// Without a stream the panel stays visible with an empty list.
						if (fileRec.getExportOrDecodeStream() == null)
							break;
						// Setting zero and then Auto makes the first column measure its width
						// again for the new rows instead of keeping the previous book's width.
						datagrid.Columns[0].Width = 0;
						datagrid.Columns[0].Width = new DataGridLength(0, DataGridLengthUnitType.Auto);
						// With an fbd record, its header is loaded first. The two underlined empty
						// rows added below then frame that block (none when it failed to load),
						// before the book's own metadata is appended after it.
						if (Book.HasFbd) {
							LoadFB2(recordInfo);
						}
						if (Book.IsFB2) {
							if (Book.HasFbd) {
								fileRec.setFilter(RecOpt.ann);
								fileRec.setFilter(fileRec.filter);
								infoList?.Insert(0, new TextFormat { underline = true, Caption = "", Content = "" });
								infoList?.Add(new TextFormat { underline = true, Caption = "", Content = "" });
							}
							// For an FB2 book with an fbd record this second call appends the
							// book's own header rows after the framed fbd block.
							LoadFB2(recordInfo);
						}
						if (Book.IsEPUB) {
							if (Book.HasFbd) {
								fileRec.setFilter(RecOpt.ann);
								fileRec.setFilter(fileRec.filter);
								infoList?.Insert(0, new TextFormat { underline = true, Caption = "", Content = "" });
								infoList?.Add(new TextFormat { underline = true, Caption = "", Content = "" });
							}
							LoadEPUB(recordInfo);
						}
					}
					else {
						// Any mode switch aimed at another target hides this panel.
						Visibility = Visibility.Collapsed;
					}
					break;
				case actType.KeyPress:
					// Escape acts only while the panel is visible: it asks for library mode and
					// marks the key handled.
					if ((Key)msg.param == Key.Escape) {
						if (Visibility == Visibility.Visible) {
							MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode, null, null, null);
							msg.Handled = true;
						}
					}
					break;
			}
		}
		public BookItem Book {
			get { return (BookItem)GetValue(BookProperty); }
			set { SetValue(BookProperty, value); }
		}
		/// <summary>
		/// Written by LoadFB2 and read by fbi, so fbi only sees the file parsed by the latest
		/// successful LoadFB2.
		/// </summary>
		FB2File fb2File;
		/// <summary>
		/// Builds rows from the EPUB package metadata and appends them to infoList; a null stream,
		/// a null book or any exception while building leaves infoList unchanged.
		/// </summary>
		void LoadEPUB(Base.RecordInfo info) {
			List<object> list = new List<object>();
			// Skips null or empty values, so a section header can be followed by no rows; captions
			// are indented two spaces under their bold header.
			Func<string, string, bool> InfoAdd = (caption, content) => {
				if (string.IsNullOrEmpty(content))
					return false;
				content = content.Replace("</strong>", " ").Replace("</p>", " ");
				list.Add(new TextFormat { Caption = "  " + caption, Content = content });
				return true;
			};
			Stream stream = info.fileRec.getExportOrDecodeStream();
			if (stream == null) return;
			EpubMeta epub = new EpubMeta(stream, info.fileName);
			if (epub.Book == null) return;
			try {
				OpfMetadata meta = epub.Book.Format.Opf.Metadata;

				list.Add(new TextFormat { Caption = "Author", fontWeight = FontWeights.Bold });
				string author = epub.Author?.Replace("</p>", " ");
				// A missing author still yields a row, so the Author header is never left empty.
				if (string.IsNullOrEmpty(author))
					author = "Error sending author info";
				InfoAdd("Author", author);
				string title = Environment.NewLine + epub.Title + Environment.NewLine;
				InfoAdd("Title", title);
				string publisher = epub.Publisher?.Replace("</p>", " ");
				InfoAdd("Publisher", publisher);
				string language = epub.Language?.Replace("</p>", " ");
				InfoAdd("Language", language);
				string identifier = epub.Identifier?.Replace("</p>", " ");
				InfoAdd("Id", identifier);
				string desc = epub.Description;
				try {
					// When the description parses as XML, the row shows its plain text first, then
					// the original markup; otherwise the raw string is kept.
					desc = string.Concat(XElement.Parse(desc).Value, Environment.NewLine, desc, Environment.NewLine);
				}
				catch { }
				InfoAdd("Description", desc);

				if (meta.Subjects != null && meta.Subjects.Count() > 0) {
					list.Add(new TextFormat { Caption = "Genres", fontWeight = FontWeights.Bold });
					foreach (string x in meta.Subjects) {
						InfoAdd("", x);
					}
				}
				// The header appears only if at least one source is non-empty, and the empty ones
				// are then skipped by InfoAdd.
				if (meta.Sources != null && meta.Sources.Count(s => !string.IsNullOrEmpty(s)) > 0) {
					list.Add(new TextFormat { Caption = "SourceInfo", fontWeight = FontWeights.Bold });
					foreach (string x in meta.Sources) {
						InfoAdd("", x);
					}
				}
				if (meta.UnknownMetas != null && meta.UnknownMetas.Count() > 0) {
					list.Add(new TextFormat { Caption = "Unknown metadata:", fontWeight = FontWeights.Bold });
					foreach (var x in meta.UnknownMetas) {
						// Entries without a Name use the Other field as their caption.
						InfoAdd(x.Name == null ? x.Other : x.Name, x.Content);
					}
				}
				if (meta.Relations != null && meta.Relations.Count(rel => !string.IsNullOrEmpty(rel)) > 0) {
					list.Add(new TextFormat { Caption = "Relations", fontWeight = FontWeights.Bold });
					foreach (string x in meta.Relations) {
						InfoAdd("", x);
					}
				}
				if (meta.Identifiers != null && meta.Identifiers.Count() > 0) {
					list.Add(new TextFormat { Caption = "Identifiers", fontWeight = FontWeights.Bold });
					foreach (var x in meta.Identifiers) {
						// An identifier with no text still gets a row, shown as "-" under its
						// scheme.
						InfoAdd(x.Scheme, string.IsNullOrEmpty(x.Text) ? "-" : x.Text);
					}
				}
				if (meta.Creators != null && meta.Creators.Count() > 0) {
					list.Add(new TextFormat { Caption = "Creators", fontWeight = FontWeights.Bold });
					foreach (var x in meta.Creators) {
						InfoAdd(x.Role, x.FileAs);
					}
				}

				// Adds a spacer row and a path row whose "..." button opens Explorer with the file
				// selected.
				if (info.fileRec.exists) {
					Button btn = new Button();
					btn.Content = "...";
					btn.Focusable = false;
					btn.Click += new RoutedEventHandler((a, b) => {
						Process proc = new Process();
						proc.StartInfo = new ProcessStartInfo("Explorer.exe", $"/select,\"{info.fileRec.fullName.Trim()}\"");
						proc.Start();
					});
					list.Add(new TextFormat { Caption = "", fontWeight = FontWeights.Bold });
					list.Add(new TextFormat { Caption = "", Inline = btn, Content = info.fileRec.fullName });
				}
				List<object> all = new List<object>();
				if (infoList != null)
					all.AddRange(infoList);
				all.AddRange(list);

				infoList = all;
			}
			catch {
			}
		}

		/// <summary>
		/// Returns false, leaving infoList untouched, if reading or parsing the header throws; on
		/// success fbi appends the rows and it returns true.
		/// </summary>
		public bool LoadFB2(Base.RecordInfo info) {
			Stream stream = info.fileRec.getExportOrDecodeStream();
			fb2File = new FB2File();
			try {
				XmlReader reader = XmlReader.Create(stream);
				StringBuilder builder = new StringBuilder();
				// Copies only the XML declaration and the FictionBook element; the loop stops
				// after that element, so nothing after it is read.
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.XmlDeclaration) {
						builder.Append("<?xml ");
						builder.Append(reader.Value);
						builder.Append("?>");
					}
					// ReadInnerXml keeps the element's content but drops its own attributes, so
					// the root is written again with fixed default and xlink namespaces.
					if (reader.Name == "FictionBook") {
						builder.Append("<FictionBook");
						builder.Append(" xmlns=\"http://www.gribuser.ru/xml/fictionbook/2.0\" xmlns:l=\"http://www.w3.org/1999/xlink\">");
						builder.Append(reader.ReadInnerXml());
						builder.Append("</FictionBook>");
						builder.Append("\n");
						break;
					}
				}
				XDocument information_data = XDocument.Parse(builder.ToString());
				// The second argument is passed as true; its meaning is defined by
				// FB2File.ReadInformation.
				fb2File.ReadInformation(information_data, true);
			}
			catch {
				return false;
			}
			fbi();
			return true;
		}
		/// <summary>
		/// Turns the parsed fb2File header into rows, one section per header part, each in its own
		/// try block so a failing part keeps the rows it already added and does not stop the later
		/// ones.
		/// </summary>
		private void fbi() {
			List<object> list = new List<object>();
			// Skips null or whitespace content and turns paragraph tags into line breaks.
			bool InfoAdd(string caption, string content) {
				if (string.IsNullOrWhiteSpace(content))
					return false;
				content = content.Replace("<p>", "").Replace("</p>", "\n");
				list.Add(new TextFormat { Caption = "  " + caption, Content = content });
				return true;
			}
			if (fb2File.titleInfo != null) {
				try {
					// The title section's blank header row stays even when no row follows it,
					// unlike the later sections.
					list.Add(new TextFormat { Caption = "", fontWeight = FontWeights.Bold });
					ItemTitleInfo titleInfo = fb2File.titleInfo;
					// The caption is plural only when there are several authors, and it is shown
					// only on the first author's row.
					string authors = "Author" + (titleInfo.Authors.Count() > 1 ? "s" : "");
					foreach (var item in titleInfo.Authors) {
						string first = item.FirstName != null ? $"Automatic {item.FirstName.Text}" : "";
						string second = item.LastName != null ? $"surname {item.LastName.Text}" : "";
						string[] parts = new string[7];
						parts[0] = item?.NickName?.ToString();
						parts[1] = ", ";
						parts[2] = item?.Email?.ToString();
						parts[3] = ", ";
						parts[4] = first;
						parts[5] = ", ";
						parts[6] = second;
						// Empty parts leave runs of separators: nickname "N" with only a surname
						// gives "N, , , surname Y", the first Replace makes "N, , surname Y" and
						// the second "N, surname Y"; with every part empty the Trim leaves "" and
						// no parentheses are added.
						string extra = string.Concat(parts).Trim(',', ' ').Replace(", , ", ", ").Replace(", , ", ", ");
						InfoAdd(authors, item.ToString() + (string.IsNullOrEmpty(extra) ? "" : " (" + extra + ")"));
						authors = "";
					}

					string str = titleInfo.BookTitle?.Text;
					if (str != null)
						str = Environment.NewLine + str + Environment.NewLine;
					InfoAdd("Title", str);
					InfoAdd("Series", FormatSequences(titleInfo.Sequences));
					InfoAdd("Genres", FormatGenres(titleInfo.Genres));
					InfoAdd("Keywords", titleInfo.Keywords?.Text.Replace(",", ", "));
					InfoAdd("Date", titleInfo.Date?.Text);
					string desc = titleInfo.Annotation;
					try {
						desc = XElement.Parse(desc).Value;
					}
					catch {
					}
					InfoAdd("Description", desc);
					InfoAdd("Translators:", FormatAuthors(titleInfo.Translators));
					string lang = titleInfo.Language;
					try {
						lang = XElement.Parse(lang).Value;
					}
					catch {
					}
					InfoAdd("Language", lang);
				}
				catch {
				}
			}
			if (fb2File.srcTitleInfo != null) {
				try {
					string s;
					list.Add(new TextFormat { Caption = "", fontWeight = FontWeights.Bold });
					ItemTitleInfo titleInfo = fb2File.srcTitleInfo;
					// Each later section compares the row count before and after its InfoAdd calls
					// to tell whether anything was added.
					int countBefore = list.Count;
					InfoAdd("Authors", FormatAuthors(titleInfo.Authors));
					s = titleInfo.BookTitle?.Text;
					if (s != null)
						s = Environment.NewLine + s + Environment.NewLine;
					InfoAdd("Title", s);
					InfoAdd("Genres", FormatGenres(titleInfo.Genres));
					InfoAdd("Keywords", titleInfo.Keywords?.Text);
					InfoAdd("Date", titleInfo.Date?.Text);
					string desc = titleInfo.Annotation;
					try {
						desc = XElement.Parse(desc).Value;
					}
					catch {
					}
					InfoAdd("Description", desc);
					InfoAdd("Translators:", FormatAuthors(titleInfo.Translators));
					string lang = titleInfo.Language;
					try {
						lang = XElement.Parse(lang).Value;
					}
					catch {
					}
					InfoAdd("Language", lang);
					// No row was added, so the header just added is removed again.
					if (countBefore == list.Count)
						list.Remove(list.Last());
				}
				catch {
				}
			}
			if (fb2File.publishInfo != null) {
				try {
					ItemPublishInfo publishInfo = fb2File.publishInfo;
					list.Add(new TextFormat { Caption = "Publisher", fontWeight = FontWeights.Bold });
					var countBefore = list.Count;
					InfoAdd("Title", publishInfo.BookTitle?.Text);
					InfoAdd("Series", FormatSequences(publishInfo.Sequences));
					InfoAdd("Publisher", publishInfo.Publisher?.Text);
					InfoAdd("City", publishInfo.City?.Text);
					InfoAdd("ISBN", publishInfo.ISBN?.Text);
					InfoAdd("Year", publishInfo.Year?.ToString());
					if (countBefore == list.Count)
						list.Remove(list.Last());
				}
				catch {
				}
			}
			if (fb2File.customInfo != null) {
				try {
					list.Add(new TextFormat { Caption = "Cover", fontWeight = FontWeights.Bold });
					int countBefore = list.Count;
					// Only entries with an InfoType become rows, captioned by that type.
					foreach (ItemCustomInfo custominfo in fb2File.customInfo) {
						if (custominfo.InfoType != null) {
							InfoAdd(custominfo.InfoType, custominfo.Text);
						}
					}

					if (countBefore == list.Count)
						list.Remove(list.Last());
				}
				catch {
				}
			}
			if (fb2File.documentInfo != null) {
				try {
					ItemDocumentInfo documentInfo = fb2File.documentInfo;
					list.Add(new TextFormat { Caption = "Document", fontWeight = FontWeights.Bold });
					int countBefore = list.Count;
					InfoAdd("Author", FormatAuthors(documentInfo.Authors));
					InfoAdd("Publisher", FormatAuthors(documentInfo.Publishers));
					InfoAdd("Program", documentInfo.ProgramUsed?.Text?.Trim());
					InfoAdd("SrcOCR", documentInfo.SourceOCR?.Text?.Trim());
					InfoAdd("SrcURL", FormatUrls(documentInfo.SourceURLs));
					InfoAdd("Id", documentInfo.Id);
					InfoAdd("Date", documentInfo.Date?.DateValue.ToString().Trim());
					InfoAdd("Version", documentInfo.Version?.ToString().Trim());
					InfoAdd("History", documentInfo.History?.ToString().Trim());

					if (countBefore == list.Count)
						list.Remove(list.Last());
				}
				catch {
				}
			}
			// Same spacer and Explorer button row as in LoadEPUB, using the fileRec field.
			if (fileRec.exists) {
				Button btn = new Button();
				btn.Content = "...";
				btn.Focusable = false;
				btn.Click += new RoutedEventHandler((a, b) => {
					Process proc = new Process();
					proc.StartInfo = new ProcessStartInfo("Explorer.exe", $"/select,\"{fileRec.fullName.Trim()}\"");
					proc.Start();
				});
				list.Add(new TextFormat { Caption = "", fontWeight = FontWeights.Bold });
				list.Add(new TextFormat { Caption = "", Inline = btn, Content = fileRec.fullName });
			}

			List<object> all = new List<object>();
			if (infoList != null)
				all.AddRange(infoList);
			all.AddRange(list);

			infoList = all;
		}
		/// <summary>
		/// Returns null for no genres so InfoAdd skips the row; otherwise maps each genre's name
		/// through TitleGenres to its title and joins them with ", ", trimming the last separator.
		/// </summary>
		private string FormatGenres(IEnumerable<TitleGenreType> genres) {
			if (genres == null || genres.Count() == 0) return null;
			StringBuilder builder = new StringBuilder();
			foreach (var genre in genres) {
				string name = genre.Genre.ToString();
				builder.Append(TitleGenres.find(name).Title + ", ");
			}
			return builder.ToString().Trim(',', ' ');
		}
		/// <summary>
		/// Rows are set both ways because the grid can reuse a row for another item; only items
		/// with a Header show details.
		/// </summary>
		private void datagrid_LoadingRow(object sender, DataGridRowEventArgs e) {
			var item = e.Row.Item as TextFormat;
			if (item != null) {
				if (item.Header != null)
					e.Row.DetailsVisibility = Visibility.Visible;
				else
					e.Row.DetailsVisibility = Visibility.Collapsed;
			}

			e.Row.Loaded += Row_Loaded;
		}

		/// <summary>
		/// Only detaches itself, so the handler runs once per row load.
		/// </summary>
		void Row_Loaded(object sender, RoutedEventArgs e) {
			(e.Source as DataGridRow).Loaded -= Row_Loaded;
		}

		/// <summary>
		/// Handlers are attached only here, for rows whose item has a Header.
		/// </summary>
		private void datagrid_RowDetailsVisibilityChanged(object sender, DataGridRowDetailsEventArgs e) {
			var item = e.Row.Item as TextFormat;
			if (item.Header != null) {
				var t = e.DetailsElement.Margin;
				// A top margin of zero marks a row not yet adjusted, so the shift and the handler
				// attachment happen once per row.
				if (t.Top == 0) {
					// Lifts the details element up over the row's cells: a 40-unit row with
					// 20-unit details gets a top margin of -20.
					e.DetailsElement.Margin = new Thickness(0, -(e.Row.ActualHeight - e.DetailsElement.ActualHeight), 0, 0);

					e.Row.Selected += new RoutedEventHandler(Row_Selected);
					e.Row.Unselected += new RoutedEventHandler(Row_Unselected);
				}
			}
		}

		/// <summary>
		/// Removing new delegate instances works because delegates compare equal by target and
		/// method; collapsing details resets the row before the grid reuses it.
		/// </summary>
		private void datagrid_UnloadingRow(object sender, DataGridRowEventArgs e) {
			e.Row.Selected -= new RoutedEventHandler(Row_Selected);
			e.Row.Unselected -= new RoutedEventHandler(Row_Unselected);
			e.Row.DetailsVisibility = Visibility.Collapsed;
		}
		/// <summary>
		/// Clearing the local values lets the row's styled colors apply again.
		/// </summary>
		private void Row_Unselected(object sender, RoutedEventArgs e) {
			(sender as DataGridRow).ClearValue(Control.ForegroundProperty);
			(sender as DataGridRow).ClearValue(Control.BackgroundProperty);
		}

		private void Row_Selected(object sender, RoutedEventArgs e) {
			DataGridRow row = sender as DataGridRow;
			// The colors are posted to the UI context, so they are set later instead of during the
			// selection change itself.
			AppSettings.UiContext.Post(state => {
				row.Foreground = SystemColors.HighlightTextBrush;
				row.Background = SystemColors.HighlightBrush;
			}, null);
		}
		public List<object> infoList {
			get { return (List<object>)GetValue(infoListProperty); }
			set { SetValue(infoListProperty, value); }
		}
	}
}
