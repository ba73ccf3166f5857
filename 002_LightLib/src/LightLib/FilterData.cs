using System.Collections.Generic;
using System.Xml;
using LightLib.Utils;
using SettingsStore;

namespace LightLib
{
	/// <summary>
	/// Используется для хранения фильра добавленного пользователем
	/// </summary>
	public class FilterData : BaseData
	{
		public override string Caption
		{
			get => Get("filter", "caption");
			set
			{
				Set(value, "caption");
				if (command != null) {
					command.Header = value;
				}

				SetProperty("Caption");
			}
		}

		public string Language
		{
			get => Get("", "lang");
			set => Set(value, "lang");
		}

		public string Genre
		{
			get => Get("", "genre");
			set => Set(value, "genre");
		}

		/// <summary>
		/// A filter has no catalogs of its own and always uses those of its parent source.
		/// </summary>
		public override string Catalog => parentSourceData.Catalog;

		public override List<string> inpxList => parentSourceData.inpxList;

		public override List<string> catalogList => parentSourceData.catalogList;

		public override dataType propCommand => dataType.PropFilter;

		public override string TypeName => "filter";

		/// <summary>
		/// The caption from the XML node is read before the command is built so the tree shows the
		/// stored name.
		/// With no source element, a new entry gets a "section" of its own in doc (the element
		/// FilterMarker's loader walks), which the caller appends.
		/// </summary>
		public FilterData(XmlDocument doc, XmlElement source, string path) : base(doc, source ?? doc.Init("section"), path)
		{
			SetID();
			command = new LinkCommand {
				data = dataType.ItemFilter,
				Header = Caption,
				Owner = this,
				ExeYes = dataType.LibraryMode,
			};
		}

		public FilterData()
		{
			Doc = new XmlDocument();
			// The setting screen's working copy: a section in a document of its own, never saved.
			section = Doc.Init("section");
		}

		public override void CopyFrom(BaseData source)
		{
			IsModified = true;
			var item = source as FilterData;
			Caption = item.Caption;
			ID = item.ID;
			// SetID runs after ID is assigned so the copied identifier is the one applied.
			SetID();
			Language = item.Language;
			Genre = item.Genre;
			// The filter is saved at once, unlike a source, which saves through OverrideList.
			Save();
		}

		public override BaseData GetCopy()
		{
			var res = new FilterData(Doc, null!, AppSettings.GetFiltersConfigPath());
			res.CopyFrom(this);
			return res;
		}
	}
}
