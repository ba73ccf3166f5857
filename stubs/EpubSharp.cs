// Stands in for Base.EpubSharp and Base.EpubSharp.Format of the missing assembly "base" (an EPUB reader
// no package registry serves): EpubMeta and the OPF metadata that InfoMode reads. The EPUB is read by the
// VersOne.Epub package, which opens the package document without loading the book's content.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.EpubSharp.Format;
using VersOne.Epub;
using VersOne.Epub.Options;

namespace Base.EpubSharp {
	public class EpubMeta {
		// Null when the stream is not a readable EPUB.
		public EpubBook Book { get; }
		public string Author { get; }
		public string Title { get; }
		public string Publisher { get; }
		public string Language { get; }
		public string Identifier { get; }
		public string Description { get; }

		// The content is read from the stream; fileName is not needed for that.
		public EpubMeta(Stream stream, string fileName) {
			EpubBookRef book;
			try {
				// The book is not disposed: that would close the caller's stream.
				book = EpubReader.OpenBook(stream, EpubReaderOptionsPreset.RELAXED);
			}
			catch (Exception) {
				return;
			}
			var package = book.Schema.Package;
			var meta = package.Metadata;
			Book = new EpubBook(new OpfMetadata(meta));
			Author = book.Author;
			Title = book.Title;
			Description = book.Description;
			Publisher = string.Join(", ", meta.Publishers.Select(p => p.Publisher));
			Language = meta.Languages.FirstOrDefault()?.Language;
			Identifier = (meta.Identifiers.FirstOrDefault(i => i.Id == package.UniqueIdentifier) ?? meta.Identifiers.FirstOrDefault())?.Identifier;
		}
	}

	public class EpubBook {
		public EpubFormat Format { get; }
		internal EpubBook(OpfMetadata metadata) { Format = new EpubFormat { Opf = new OpfDocument { Metadata = metadata } }; }
	}
}

namespace Base.EpubSharp.Format {
	public class EpubFormat {
		public OpfDocument Opf { get; internal set; }
	}

	public class OpfDocument {
		public OpfMetadata Metadata { get; internal set; }
	}

	public class OpfMetadata {
		public List<string> Subjects { get; }
		public List<string> Sources { get; }
		public List<string> Relations { get; }
		public List<OpfMetadataIdentifier> Identifiers { get; }
		public List<OpfMetadataCreator> Creators { get; }
		// The meta elements.
		public List<OpfMetadataMeta> UnknownMetas { get; }
		internal OpfMetadata(VersOne.Epub.Schema.EpubMetadata m) {
			Subjects = m.Subjects.Select(s => s.Subject).ToList();
			Sources = m.Sources.Select(s => s.Source).ToList();
			Relations = m.Relations.Select(r => r.Relation).ToList();
			Identifiers = m.Identifiers.Select(i => new OpfMetadataIdentifier { Scheme = i.Scheme, Text = i.Identifier }).ToList();
			Creators = m.Creators.Select(c => new OpfMetadataCreator { Role = c.Role, FileAs = c.FileAs }).ToList();
			UnknownMetas = m.MetaItems.Select(x => new OpfMetadataMeta { Name = x.Name, Other = x.Property, Content = x.Content }).ToList();
		}
	}

	public class OpfMetadataIdentifier {
		public string Scheme { get; internal set; }
		public string Text { get; internal set; }
	}

	public class OpfMetadataCreator {
		public string Role { get; internal set; }
		public string FileAs { get; internal set; }
	}

	public class OpfMetadataMeta {
		public string Name { get; internal set; }
		// The property of an EPUB 3 meta, which has no name.
		public string Other { get; internal set; }
		public string Content { get; internal set; }
	}
}
