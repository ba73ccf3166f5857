/*
 * Declares one flat enumeration whose members name data kinds, commands, toolbar actions, history
 * records and application modes, so a single value can tag any of them. The groups are marked only
 * by comments; the type itself does not keep them apart.
 */
namespace LightLib
{
	/// <summary>
	/// No member has an explicit value, so each one takes its position counting from zero. That
	/// makes none equal to 0 and also the default of any unset field of this type, LibCollection 1
	/// and LibItem 2.
	/// </summary>
	public enum dataType
	{
		none,
		LibCollection,
		LibItem,
		ExeYes,
		// catalog
		list,
		/// <summary>
		/// Numbering runs straight on across the comment groups, so list is 4 and author is 5.
		/// </summary>
		author,
		language,
		genre,
		seria,
		catalog,

		// data
		search,
		history,
		historyItem,
		historyItemRec,
		historyItemPath,
		historyChanged,
		Markers,
		Book,
		BaseItem,
		instance,
		index,

		ImageList,
		Image,
		Model,
		ReaderFont,

		currentData,
		baseData,
		sourceData,
		favoriteData,
		filterData,
		applyFilter,
		scrollAuthor,

		GridColumns,
		Expand,
		Collapse,

		Tabs,
		ShowImageInBook,
		ReaderFrameColor,

		FontFamily,
		FontSize,

		// const savebook
		Save,
		SaveAs,
		SelectFolder,
		SaveChecked,
		OpenFolder,
		UncheckSelectedBooks,
		IsSavingBooks,

		ConverterOne,
		ConverterAll,

		OpenWith,        // открыть с помощью внешней программы
		ReadSelected,
		OpenExternal,    // открыть во внешней программе
		OpenWithExternal,// открыть в зарегистрированной ext

		RemoveBooks,
		RemoveOneBook,
		RemoveCheckedBooks,

		FavBooksDeleted,

		BeginUpdate,
		EndUpdate,

		// const sourceData
		AddSource,
		RemoveSource,
		PropSource,
		ItemSource,
		FullMenuSource,
		UnloadSource,
		AddBooks,

		// const filterData
		AddFilter,
		RemoveFilter,
		PropFilter,
		CancelFilter,
		ItemFilter,
		FullMenuFilter,

		// const favoriteData
		AddFavorite,
		RemoveFavorite,
		PropFavorite,
		CancelFavorite,
		ItemFavorite,
		FullFavorite,

		// const favoriteData toolBar
		AddFilesToFavorite,
		AddFolderToFavorite,
		ClearFavoriteFolder,
		ListFavorite,
		ListCheckedFavorite,


		// const LeftHistory toolBar
		gotoAuthor,
		gotoSeria,

		// const RightHistory toolBar
		gotoPreviewAuthor,
		gotoPreviewSeria,

		// help
		help,

		// historyItems
		selectedRecord,
		readerRecord,

		// const
		gotoByRecord,
		OpenFile,
		OpenFavFolder,
		AddBindFolder,
		OpenFileArgs,
		OpenHistory,
		CloseProgram,

		Associated,

		CurrentCatalog,
		MainModel,

		cancelAction,
		LibraryMode,
		ReaderMode,
		FotoMode,
		InfoMode,
		ParserMode,
		HistoryMode,
		SettingMode,
		InitMode,

		IsBusy,
		IsShowCopies,
		IsShowPreview,
		IsBookInTab,
		IsSeriesShow,
		IsBookReader,
		PropBackground,
		Focus,
		/// <summary>
		/// Inserting or reordering members shifts the integer of every later member, while
		/// appending after IsStart leaves existing values unchanged.
		/// </summary>
		IsStart


	}
}
