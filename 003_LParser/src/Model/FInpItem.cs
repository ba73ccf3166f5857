using System.Windows;

namespace LParser.Model
{
    /// <summary>
    /// Pairs a base catalogue item with its current index and its local archive or file location.
    /// </summary>
    class FInpItem : BaseNotify
    {
		/// <summary>
		/// базовый элемент
		/// </summary>
		FCommonItem _item;
		public FCommonItem item { get => _item; set => _item = value; }

		/// <summary>
		/// текущий индекс
		/// </summary>
		int _index;
		public int index { get => _index; set => _index = value; }

		/// <summary>
		/// имеется архив или отдельный файл
		/// </summary>
		internal bool? hasarchive;

		/// <summary>
		/// имеется архив или отдельный файл
		/// </summary>
		public bool? HasArchive { get => hasarchive; set { hasarchive = value; SetProperty("HasArchive"); } }

		/// <summary>
		/// Путь к локальному файлу. Если путь к файлу следует из индекса - он не сохраняется
		/// </summary>
		internal string localpath;

		/// <summary>
		/// True when localpath holds more than white space.
		/// </summary>
		internal bool HasLocalPath { get => !string.IsNullOrWhiteSpace(localpath); }
    }
}
