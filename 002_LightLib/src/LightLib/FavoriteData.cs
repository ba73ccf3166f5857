/*
 * Represents a favorites list whose name, id, sync flag, book count and book entries all live in
 * an InpXml object rather than in a settings element, while catalog paths and lists come from the
 * parent source. Records are added by their inp text, after which the filter is refreshed and the
 * file saved; removal goes by each record's full key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using Base;
using LightLib.Utils;

namespace LightLib
{
	/// <summary>
	/// Используется для хранения избранного добавленного пользователем.
	/// InpXml хранит данные книг добавленных в избранное.
	/// </summary>
	public class FavoriteData : BaseData
	{
		private InpXml _xml;

		public InpXml xml
		{
			get => _xml;
			set => _xml = value;
		}

		/// <summary>
		/// Renaming writes the name into the InpXml, updates the tree command's header when a
		/// command exists, and raises the change notification.
		/// </summary>
		public override string Caption
		{
			get => xml.name;
			set
			{
				xml.name = value;
				if (command != null) {
					command.Header = value;
				}

				SetProperty("Caption");
			}
		}


		/// <summary>
		/// Unlike Caption or IsSyncInpx, ID tolerates a missing InpXml: the getter yields null and
		/// the setter does nothing.
		/// </summary>
		public override string ID
		{
			get => xml?.id;
			set
			{
				if (xml is not null) {
					xml.id = value;
				}
			}
		}

		public override bool IsSyncInpx
		{
			get => xml.insert;
			set => xml.insert = value;
		}

		public override string Catalog => parentSourceData.Catalog;

		public override List<string> inpxList => parentSourceData.inpxList;

		public override List<string> catalogList => parentSourceData.catalogList;


		public override string TypeName => "favorite";

		public override dataType propCommand => dataType.PropFavorite;

		/// <summary>
		/// The count shown is the book count kept by the InpXml.
		/// </summary>
		public override int ChildsCount => xml.books;

		public FavoriteData(string file)
		{
			xml = new InpXml(file, true);
			command = new LinkCommand {
				data = dataType.ItemFavorite,
				Owner = this,
				ExeYes = dataType.LibraryMode,
			};
		}

		public FavoriteData(XmlDocument doc, XmlElement elem, string path, InpXml xml) : base(doc, elem, path)
		{
			this.xml = xml;
			command = new LinkCommand {
				data = dataType.ItemFavorite,
				Header = this.xml.name,
				Owner = this,
				ExeYes = dataType.LibraryMode,
			};
		}

		/// <summary>
		/// копирует из источника данных
		/// </summary>
		/// <param name="source"></param>
		public override void CopyFrom(BaseData source)
		{
			Caption = source.Caption;
			ID = source.ID;
			IsSyncInpx = source.IsSyncInpx;
			IsModified = true;
			SetID();
		}

		internal void StoreRecords(List<Record> tagList)
		{
			var list = new List<string>();
			var removelist = new List<Record>();
			// A record whose inp text is null or empty is not stored: its slot in the caller's
			// tagList becomes null, and its title is reported in a message box after saving. For
			// example, three records with one lacking inp text store two lines and report one
			// book.
			for (int i = 0; i < tagList.Count; i++) {
				var rec = tagList[i];
				if (string.IsNullOrEmpty(rec.getInp())) {
					removelist.Add(rec);
					tagList[i] = null;
					continue;
				}
				list.Add(rec.getInp());
			}
			xml.Addfile(list, false, -1);
			xml.AddFilter();
			Save();
			if (removelist.Count > 0) {
				var stb = new StringBuilder();
				foreach (var rc in removelist) {
					stb.AppendLine(string.Concat("Книга ", rc.Title, " требует синхронизации"));
				}

				MessageBox.Show(
					removelist.Count.ToString() + " книг не добавлено в избранное \"" + Caption + "\"\n" + stb.ToString(),
					"Избранное \"" + Caption + "\"");
			}
		}

		/// <summary>
		/// Удаляет из Избранного записи которые добавленные с контента
		/// </summary>
		/// <param name="param"> List&lt;BookRecord&gt;</param>
		public void RemoveRecordContent(object param)
		{
			if (param is not List<Record> rels) {
				return;
			}

			// Anything other than a List of Record is ignored; null entries are skipped, the rest
			// are removed by fullKey, then the file is saved.
			var s = rels.Where(rec => rec != null).Select(rec => rec.fullKey).ToList();
			xml.removeKeys(s);
			Save();
		}



		/// <summary>
		/// Очищает избранное.
		/// </summary>
		public void ClearFolder()
		{
			xml.Clear();
			Save();
		}

		public override void Save()
		{
			xml?.Save();
		}

		/// <summary>
		/// A favorite reports one catalog, the empty string.
		/// </summary>
		public override List<string> catalogs => [string.Empty];
	}
}
