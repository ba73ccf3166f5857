/*
 * Represents a library source stored as one settings element. Caption, catalog, bound folder,
 * level and sync flag go through Get and Set, while inpx and catalog paths are kept as repeated
 * child elements. Paths are stored with the base path collapsed and expanded again when read. A
 * source is its own parent source, and its tree command is bold when a bound folder is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Editor;
using LightLib.Utils;
using SettingsStore;

namespace LightLib
{
	/// <summary>
	/// Используется для хранения источника данных добавленного пользователем
	/// </summary>
	public class SourceData : BaseData
	{
		private Editor.Model _extModel;

		public override string Caption
		{
			get => Get("source", "caption");
			set
			{
				Set(value, "caption");
				if (command != null) {
					command.Header = value;
				}

				SetProperty("Caption");
			}
		}

		public override string Catalog
		{
			get
			{
				// An empty or whitespace value is returned as stored, without expanding the base
				// path.
				var s = Get("", "catalog");
				if (string.IsNullOrWhiteSpace(s))
					return s;
				s = AppSettings.ExpandBasePath(s);
				return s;
			}
			set
			{
				var s = AppSettings.CollapseBasePath(value);
				Set(s, "catalog");
			}
		}

		public string BindFolder
		{
			get => AppSettings.ExpandBasePath(Get("", "properties"));
			set
			{
				var s = AppSettings.CollapseBasePath(value);
				Set(s, "properties");
				SetProperty("Path");
			}
		}

		public override bool IsSyncInpx
		{
			// A missing or unparsable value reads as false.
			get => bool.TryParse(Get("insert", "synch"), out bool t) ? t : false;
			set => Set(value.ToString(), "synch");
		}

		public Editor.Model extModel
		{
			get => _extModel;
			set => _extModel = value;
		}

		/// <summary>
		/// Returns direct children of the section whose name matches exactly, in document order, as
		/// a separate list, so callers may remove them while iterating.
		/// </summary>
		private List<XmlNode> getNodes(string val)
		{
			var arr = new List<XmlNode>();
			var node = section.ChildNodes;
			foreach (XmlNode n in node)
			{
				if (n.Name != val)
					continue;
				arr.Add(n);
			}

			return arr;
		}

		private void deleteNodes(string elem)
		{
			foreach (var n in getNodes(elem)) {
				section.RemoveChild(n);
			}
		}

		private void addNodes(string elem, List<string> list)
		{
			foreach (var s in list) {
				// Children are re-read for each path, so a path matching an existing or just-added
				// entry, ignoring case, is skipped; "A.inpx" and "a.INPX" yield one element.
				var node = getNodes(elem).Find(n => string.Compare(n.Get(), s, true) == 0);
				if (node is null) {
					var e = Doc.Init(elem);
					e.Set(s);
					section.Add(e);
				}
			}
		}

		/// <summary>
		/// Путь к файлам *.inpx
		/// </summary>
		public override List<string> inpxList
		{
			get => getNodes("insert").Select(node => AppSettings.ExpandBasePath(node.Get())).ToList();
			set
			{
				// Replaces every insert element, storing each path with the base path collapsed.
				deleteNodes("insert");
				addNodes("insert", value.Select(path => AppSettings.CollapseBasePath(path)).ToList());
				base.inpxList = value;
			}
		}


		/// <summary>
		/// Путь к каталогам *.zip
		/// </summary>
		public override List<string> catalogList
		{
			get => getNodes("catalog").Select(node => AppSettings.ExpandBasePath(node.Get())).ToList();
			set
			{
				// IsModified becomes true when the count differs or any position differs ignoring
				// case, checked against the stored elements before they are replaced.
				IsModified = false;
				var el = getNodes("catalog");
				if (value.Count != el.Count)
					IsModified = true;
				else {
					for (int i = 0; i < el.Count; i++) {
						if (el[i].Get().ToLower() != value[i].ToLower()) {
							IsModified = true;
							break;
						}
					}
				}

				deleteNodes("catalog");
				addNodes("catalog", value.Select(path => AppSettings.CollapseBasePath(path)).ToList());
				base.inpxList = value;
			}
		}

		public int filterLevel
		{
			get
			{
				// A bound source reports level 0; otherwise a missing or non-numeric value parses
				// to 0.
				if (IsBind)
					return 0;
				var rez = Get("", "level");
				int.TryParse(rez, out var nr);
				return nr;
			}
			set => Set(value.ToString(), "level");
		}

		public override BaseData parentSourceData => this;

		public override dataType propCommand => dataType.PropSource;

		public override string TypeName => "source";

		/// <summary>
		/// The element of a source in the settings file, the one LinkMenuMarker's loader walks.
		/// </summary>
		internal static readonly string SectionName = StringDecoder.StringTable.Decode(-1424125808 >> 3 ^ -178016784);

		/// <summary>
		/// With no source element, a new entry gets one of its own in doc, which the caller appends.
		/// </summary>
		public SourceData(XmlDocument doc, XmlElement source, string path) : base(doc, source ?? doc.Init(SectionName), path)
		{
			// IsBind is derived before the command is built, so the tree item starts bold exactly
			// when a bound folder is stored.
			IsBind = !string.IsNullOrEmpty(BindFolder);
			SetID();
			command = new LinkCommand {
				data = dataType.ItemSource,
				Header = Caption,
				Owner = this,
				IsBold = IsBind,
				ExeYes = dataType.LibraryMode,
			};
		}

		public SourceData()
		{
			Doc = new XmlDocument();
			// The setting screens' working copy: a section in a document of its own, never saved.
			section = Doc.Init(SectionName);
		}

		public override void CopyFrom(BaseData source)
		{
			var item = source as SourceData;
			IsBind = source.IsBind;
			IsModified = true;
			Caption = item.Caption;
			ID = item.ID;
			SetID();
			BindFolder = item.BindFolder;
			filterLevel = item.filterLevel;
			IsSyncInpx = item.IsSyncInpx;
			OverrideList(source.inpxList, source.catalogList);
			if (command is not null) {
				command.IsBold = IsBind;
			}
		}

		public void OverrideList(List<string> inpx, List<string> catalog)
		{
			// Both lists are cleared first, so the section holds just the given paths,
			// deduplicated ignoring case, and is saved at once.
			deleteNodes("insert");
			deleteNodes("catalog");
			addNodes("insert", inpx);
			addNodes("catalog", catalog);
			Save();
		}

		public override BaseData GetCopy()
		{
			// The copy gets a new element in the same document and is filled by CopyFrom; GetCopy
			// does not append that element.
			var res = new SourceData(Doc, null!, AppSettings.GetFiltersConfigPath());
			res.CopyFrom(this);
			return res;
		}

		/// <summary>
		/// A bound source reports its bound folder as its single catalog.
		/// </summary>
		public override List<string> catalogs => IsBind ? new List<string>() { BindFolder } : catalogList;
	}
}
