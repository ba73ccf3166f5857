/*
 * Keeps the list of favorites: each favorite is an .inpx file in the arhiveinp data folder, listed
 * by name in an XML index, and one of them is the default favorite, whose type equals
 * AppSettings.FileExtension. initMarkers rebuilds the list at start from the index and the folder:
 * it drops unreadable entries, adopts files the index does not list and creates the default
 * favorite if none is found. Requests arrive through MsgListener as action and data pairs:
 * CanExecute answers enable the menu commands, Execute runs add, edit, remove, clear and
 * file-append work, and the marker reports back with MessageRouter messages such as load, unload
 * and selected. ItemsUpdate rebuilds the favorites menu and the popup menu and wraps each
 * favorite's command into the load, add, import and export submenus; it serves as the
 * collection-changed handler and is also called directly after an edit. Work that touches the UI
 * is posted to AppSettings.UiContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml;
using LightLib;
using SettingsStore;
using MessageBus;
using GridHelpers;
using static LightLib.WrapCommand;

namespace Favorites
{
    internal class FavoritesMarker : BaseMarker
    {
        /// <summary>
        /// The default favorite. initMarkers always leaves it set, and the local variable of the
        /// same name in Setting hides it.
        /// </summary>
        BaseData FavoriteNote;
        protected override bool CanReSelect { get => true; }
        /// <summary>
        /// These accessors for the default favorite are used by initialisation, the CanExecute
        /// check, AddBooks, OpenFileArgs and OpenHistory.
        /// </summary>
        private BaseData getFavoriteData()
        {
            return FavoriteNote;
        }
        private void setFavoriteData(BaseData value)
        {
            FavoriteNote = value;
        }
        #region - Construct -
        public FavoritesMarker()
        {
            // The constructor only fills the caption, the configuration name and the data type
            // that BaseMarker holds.
            Caption = "favorites";
            configName = "favorite_config";
            myType = dataType.favoriteData;
        }
        #endregion
        #region - Methods -
        //--Из списка избранного сформировать меню выбора--
        protected override List<object> getCommandList(int itemsCount)
        {
            // Builds the fixed commands that follow the favorites in a menu. The leading Separator
            // is added only when itemsCount is above zero. Each call makes a new list and new
            // Separator objects, and ItemsUpdate relies on that when it calls this twice.
            List<object> commands = new List<object>();
            if (itemsCount > 0) commands.Add(new Separator());
            commands.Add(FindResource("AddFavorite"));
            commands.Add(FindResource("PropFavorite"));
            commands.Add(FindResource("RemoveFavorite"));
            commands.Add(new Separator());
            commands.Add(FindResource("AddFilesToFavorite"));
            commands.Add(FindResource("AddFolderToFavorite"));
            commands.Add(FindResource("ClearFavoriteFolder"));
            commands.Add(FindResource("CancelFavorite"));
            return commands;
        }
        //--При изменении набора записей обновить меню--
        protected override void ItemsUpdate(object sender, NotifyCollectionChangedEventArgs e)
        {
            //--- Получить текущий список ---
            var list = new List<object>();
            // Each entry of Items is cast to BaseData, and list collects each favorite's own
            // command; wrap_command later casts these back to LinkCommand.
            foreach (BaseData item in Items) list.Add(item.command);
            //--В меню избранного добавлены пункты--
            var load_command = TryFindResource(Command_MenuItemActive) as LinkCommand;
            // The load and add submenus get checkable wrappers, and the import and export submenus
            // get plain ones. Each wrapper carries the submenu's data together with the favorite's
            // command.
            load_command.Items = wrap_command(
                load_command, true, false, ref list);
            var save_command = FindResource(Command_MenuItemAdd) as LinkCommand;
            save_command.Items = wrap_command(
                save_command, true, false, ref list);
            var import_command = FindResource(Command_Import) as LinkCommand;
            import_command.Items = wrap_command(
                import_command, false, false, ref list);
            var export_command = FindResource(Command_Export) as LinkCommand;
            export_command.Items = wrap_command(
                export_command, false, false, ref list);
            LinkCommand favorites_command = FindResource(Command_Favorites) as LinkCommand;
            // Reassigning list has to come last, because the four calls above need list to still
            // hold the favorites' own commands and not the wrappers made here.
            list = wrap_command(
                favorites_command, true, true, ref list);
            // prop_list is copied before the fixed commands are appended, so each menu gets its
            // own tail from a separate getCommandList call, since a WPF element can have only one
            // parent. For example, with three favorites each menu ends up with 3 wrappers and 9
            // fixed entries.
            List<object> prop_list = new List<object>(list);
            list.AddRange(getCommandList(list.Count));
            prop_list.AddRange(getCommandList(list.Count));
            favorites_command.Items = list;
            PopupMenu.ItemsSource = prop_list;
            // Posted to the UI context so that WPF asks all commands for their CanExecute state
            // again once the menus have changed.
            AppSettings.UiContext.Post(o => CommandManager.InvalidateRequerySuggested(), null);
        }

        //----MessageListener------------------------------
        public override void MsgListener(Message message)
        {
            object param = message.param;
            base.MsgListener(message);
            // Dispatches on the action first and on the data kind second; answers are returned by
            // setting message.result.
            switch (message.action)
            {
                case actType.init:
                    if (message.data == dataType.favoriteData)
                    {
                        // Only an init for favorite data runs initConfig, and its result becomes
                        // the message result.
                        message.result = initConfig(false);
                    }
                    break;

                case actType.selectedMarker:
                    {
                        // IsSelectionMode is true only while the status and the selection below
                        // are being set, and it is reset afterwards.
                        IsSelectionMode = true;
                        switch (message.data)
                        {
                            case dataType.favoriteData:
                                // A null param makes the marker active and any other param makes
                                // it selected; a selected favorite is then loaded with
                                // CanLoadFilter.
                                Status = (param == null) ? MarkerStatus.active: MarkerStatus.selected;
                                if (Selected != null) MessageRouter.SendMessage(actType.load, dataType.favoriteData, Selected, CanLoadFilter, null);
                                break;

                            case dataType.sourceData:
                                // Choosing a source drops the favorite selection and its
                                // highlight.
                                Status = MarkerStatus.none;
                                Selected = null;
                                break;

                            case dataType.filterData:
                                // A filter keeps the favorite's highlight: none without a
                                // selection, otherwise active or selected by param, in the same
                                // way as for favorite data.
                                if (Selected == null)
                                        Status = MarkerStatus.none;
                                else if (param == null)
                                        Status = MarkerStatus.active;
                                else
                                        Status = MarkerStatus.selected;
                                break;
                        }
                        IsSelectionMode = false;
                    }
                    break;
                case actType.unload:
                    switch (message.data)
                    {
                        // Unloading favorites clears the selection, while unloading a filter
                        // returns a selected favorite to active status.
                        case dataType.favoriteData:
                            Selected = null;
                            break;
                        case dataType.filterData:
                            if (Selected != null)
                                Status = MarkerStatus.active;
                            break;
                    }
                        break;
                case actType.CanExecute:
                    {
                        switch (message.data)
                        {
                            case dataType.AddFavorite:
                                // Adding a favorite is always allowed.
                                message.result = true;
                                break;
                            
                            case dataType.RemoveFavorite:
                            case dataType.PropFavorite:
                            case dataType.CancelFavorite:

                            case dataType.AddFilesToFavorite:
                            case dataType.AddFolderToFavorite:
                            case dataType.ClearFavoriteFolder:
                                // The default favorite can't be removed or edited. For example,
                                // RemoveFavorite with the default favorite selected answers false
                                // before the list box is checked.
                                if (Selected == getFavoriteData() && 
                                    (message.data == dataType.RemoveFavorite ||
                                     message.data == dataType.PropFavorite))
                                {
                                    message.result = false;
                                    break;
                                }
                                // Clearing is refused when the selected favorite's file is a
                                // folder; Selected is cast to FavoriteData for this check.
                                if (Selected != null && 
                                    message.data == dataType.ClearFavoriteFolder &&
                                    (Selected as FavoriteData).xml.IsFolder)
                                {
                                    message.result = false;
                                    break;
                                }
                                // Every other case in this group is enabled only while the list
                                // box has a selected item.
                                message.result = (lbox != null && lbox.SelectedItem != null) ; 
                                break;

                            case dataType.ItemFavorite:
                               // Menu entries made from a favorite: full-open and file or folder
                               // loading are always enabled, and any other wrapper is disabled for
                               // the favorite that is already selected.
                               if (message.wrapData == dataType.FullFavorite ||
                                   message.wrapData == dataType.OpenFile ||
                                   message.wrapData == dataType.OpenFavFolder)
                                {
                                    message.result = true;
                                    break;
                                }
                                message.result = (message.Owner != Selected);
                                break;

                            case dataType.OpenFile:
                            case dataType.OpenFavFolder:
                                message.result = true;
                                break;
                        }
                    }
                    break;
                case actType.Execute:
                    switch (message.data)
                    {
                        case dataType.AddFavorite:
                        case dataType.PropFavorite:
                            // Adding and editing both go through Setting, which tells the two
                            // apart by message.data.
                            Setting(message.data);
                            break;

                        case dataType.RemoveFavorite:
                            Remove();
                            break;

                        case dataType.CancelFavorite:
                            // Unload is sent only when a favorite was selected, but the selection
                            // is cleared either way.
                            if (Selected != null)
                                MessageRouter.SendMessage(actType.unload, dataType.favoriteData, null, null, null);
                            
                            Selected = null;
                            break;

                        case dataType.AddFolderToFavorite:
                            // Loads a folder or single files into the selected favorite;
                            // setFavoriteFolder returns at once when the selection is not a
                            // FavoriteData.
                            setFavoriteFolder(Selected as FavoriteData, true);
                            break;

                        case dataType.AddFilesToFavorite:
                            setFavoriteFolder(Selected as FavoriteData, false);
                            break;
                        
                        case dataType.ItemFavorite:
                            // Owner is the favorite behind the clicked wrapper, and it is null if
                            // it is not a FavoriteData.
                            FavoriteData fd = message.Owner as FavoriteData;
                            switch (message.wrapData)
                            {
                                case dataType.FullFavorite:
                                    // Choosing the favorite that is already selected runs
                                    // SelectionChanged again instead of assigning the same value.
                                    if (Selected == fd)
                                        SelectionChanged(null,null);
                                    else
                                        Selected = fd;
                                    break;

                                case dataType.OpenFile:
                                    if (fd != null) 
                                        setFavoriteFolder(fd, false);
                                    break;

                                case dataType.OpenFavFolder:
                                    if (fd != null) 
                                        setFavoriteFolder(fd, true);
                                    break;
                            }
                            break;
                    
                        case dataType.AddBooks:
                            // Records go to the favorite passed in param, or to the default
                            // favorite when param is not a FavoriteData. The text animation is
                            // posted to the UI thread, and the favorite used becomes the result.
                            var favorite = message.param as FavoriteData;
                            if (favorite == null) 
                                favorite = getFavoriteData() as FavoriteData;
                            var list = message.param1 as List<Record>;
                        
                            favorite?.StoreRecords(list);
                            AppSettings.UiContext.Post(delegate
                            {
                                ShowLoadStatus(favorite, 1);                         
                            }, null);
                            message.result = favorite;
                            break;

                        case dataType.RemoveBooks:
                            // param holds the records to remove; a non-null param1 makes
                            // DeleteRecords skip its confirmation.
                            message.result = DeleteRecords(message.param, false, message.param1);
                            break;

                        case dataType.ClearFavoriteFolder:
                            message.result = DeleteRecords(null, true, null);
                            break;

                        case dataType.OpenFileArgs:
                            // Command-line files are looked up as catalog entries and always
                            // opened with play on.
                            message.result = AppendFiles(message.param as List<string>, getFavoriteData() as FavoriteData, true, true);
                            break;

                        case dataType.OpenHistory:
                            // param1 must hold a bool, since it is unboxed directly. History
                            // entries are appended as raw lines, and this flag only decides
                            // whether the first one plays.
                            var play = (bool)message.param1;
                            message.result = AppendFiles(message.param as List<string>, getFavoriteData() as FavoriteData, play, false);
                            break;
                    }
                    break;
            
                case actType.Request:
                    switch (message.data)
                    {
                        case dataType.CurrentCatalog:
                            if (Selected != null)
                            {
                                // Answered only when a favorite is selected, and only then is the
                                // message marked as handled.
                                message.result = Selected.Catalog;
                                message.Handled = true;
                            }
                            break;
                    }
                    break;
                case actType.ShowRecord:
                    {
                        switch (message.data)
                        {
                            case dataType.favoriteData:
                                message.result = false;
                                Global.SendSplashParammakerString(message.param);
                                break;

                            default:
                                break;
                        }
                    }
                break;
            }
        }
        /// <summary>
        /// Plays the text-scale animation for a favorite. When the marker's list is shown, it looks
        /// up the ListBoxItem generated for res and a TextBlock inside it; otherwise it animates
        /// the marker's caption. AddBooks passes mode 1.
        /// </summary>
        private void ShowLoadStatus(BaseData res, int mode)
        {
            TextBlock cap;
            if (IsMarkerVisible)
            {
                ListBoxItem cur_item = listbox.ItemContainerGenerator.ContainerFromItem(res) as ListBoxItem;
                cap = DataGridHelper.FindVisualChild<TextBlock>(cur_item);
            }
            else
                cap = captionText;

            DataGridHelper.AnimateTextScale(cap, mode);
        }
        /// <summary>
        /// Opens the favorite editor for a new favorite or for a copy of the selected one. The edit
        /// works on a fresh FavoriteData with a random ID and file path, so nothing changes until
        /// TryCompleted accepts it. TryCompleted rejects a caption that another favorite already
        /// uses, ignoring case, and otherwise posts the commit to the UI thread. TryCompleted is
        /// set before settingOpen is sent.
        /// </summary>
        protected override void Setting(dataType mode)
        {
            // GetRandomFileName returns a name with an extension; only its base is used, both as
            // the ID and as the .inpx file name.
            var FavoriteID = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            var FavoriteNote = new FavoriteData(AppSettings.GetDataFolder() + "arhiveinp/" + FavoriteID + ".inpx");
            FavoriteNote.Mode = mode;
            FavoriteNote.ID = FavoriteID;
            // The start keeps only favourite files with a type (initMarkers).
            FavoriteNote.xml.Type = FavoriteNote.TypeName;
            // For an edit, the working copy is filled from the selected favorite.
            if (mode == dataType.PropFavorite)
                FavoriteNote.CopyFrom(Selected);
            FavoriteNote.TryCompleted = () =>
            {
                foreach (var item in Items)
                {
                    if (string.Compare(item.Caption, FavoriteNote.Caption, true) == 0)
                    {
                        // When editing, the favorite may keep its own name. For example, renaming
                        // "Books" to "books" matches only itself and passes.
                        if (mode == dataType.PropFavorite && item == Selected)
                            continue;

                        MessageBox.Show(FavoriteNote.Caption + ": a favorite with this name already exists.", "Favorites", MessageBoxButton.OK, 
                            MessageBoxImage.Exclamation);
                        return false;
                    }
                }
                // The commit runs later on the UI context, so TryCompleted returns true before
                // Items or the index change.
                AppSettings.UiContext.Post(delegate
                {
                    if (mode == dataType.AddFavorite)
                    {
                        // For an add, the new file's name is appended to the index as a child of
                        // Root, and then the index and the favorite file are saved.
                        var nodeup = Doc.CreateElement(Command_MenuItemAdd);
                        nodeup.InnerText = Path.GetFileName(FavoriteNote.xml.FileName);
                        var nodecur = Root;
                        if (nodecur != null)
                            nodecur.AppendChild(nodeup);
                        //--Сохранить список избранного в arhiveinp--
                        try
                        {
                            // A failed index save is ignored; the favorite file is still saved and
                            // the item still added.
                            Doc.Save(AppSettings.GetFavoritesIndexPath());
                        }
                        catch { }
                        FavoriteNote.Save();
                        FavoriteNote.command.Header = FavoriteNote.Caption;
                        Items.Add(FavoriteNote);
                        lbox.ScrollIntoView(FavoriteNote);
                    }
                    if (mode == dataType.PropFavorite)
                    {
                        // Only here is Selected changed, by copying the accepted values back into
                        // it; the menus are then rebuilt to show the new caption.
                        Selected.CopyFrom(FavoriteNote);
                        Selected.Save();
                        ItemsUpdate(null, null);
                        // A modified favorite is reloaded through selectedMarker; otherwise only a
                        // properties message is posted.
                        if (Selected.IsModified)
                        {
                            MessageRouter.PostMessage(actType.selectedMarker, dataType.favoriteData, Selected);
                        }
                        else
                        {
                            MessageRouter.PostMessage(actType.properties, dataType.favoriteData, Selected);
                        }
                    }
                }, null);
                return true;
            };

            MessageRouter.SendMessage(actType.settingOpen, dataType.favoriteData, FavoriteNote, null, null);
        }
        /// <summary>
        /// Asks for confirmation, with Cancel as the default, and then deletes the favorite's file.
        /// Only when Delete returns true are its index node, list item and selection dropped and an
        /// unload sent.
        /// </summary>
        protected override void Remove()
        {
            if (MessageBox.Show((Selected.Caption ?? "") + " - remove this favorite?", "Favorites", MessageBoxButton.OKCancel,
                    MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
            {
                var re = (Selected as FavoriteData).xml;
                if (re.Delete())
                {
                    XmlNode new_root_child = null;
                    foreach (XmlNode item in Root.ChildNodes)
                    {
                        // The index node is found by comparing its text with the ID plus ".inpx",
                        // ignoring case. If no node matches, the index is still saved and the item
                        // still removed.
                        if (string.Compare(item.InnerText, re.ID + ".inpx", true) == 0)
                        {
                            new_root_child = item;
                            break;
                        }
                    }
                    if (new_root_child != null) Root.RemoveChild(new_root_child);
                    Doc.Save(AppSettings.GetFavoritesIndexPath());
                    Items.Remove(Selected);
                    MessageRouter.SendMessage(actType.unload, dataType.favoriteData, null, null, null);
                    Selected = null;
                }
            }
        }

        //----Инициализация избранного-------------------
        protected override bool initMarkers()
        {
            // Rebuilds Items at start in three passes: entries the index lists, files in the
            // folder the index does not list, and a new default favorite when neither pass yields
            // one. If the index is not valid XML, it is read once more through a StreamReader that
            // detects the encoding from a byte-order mark. If that or any other load fails, the
            // index is replaced by an empty document with a creator element.
            Doc = new XmlDocument();
            try
            {
                Doc.Load(AppSettings.GetFavoritesIndexPath());
            }
            catch (XmlException)
            {
                try
                {
                    using (System.IO.StreamReader backup = new System.IO.StreamReader(AppSettings.GetFavoritesIndexPath(), true))
                    {
                        Doc.Load(backup);
                    }
                }
                catch
                {
                    Doc = null;
                }
            }
            catch (Exception)
            {
                Doc = null;
            }
            if (Doc == null)
            {
                try
                {
                    // The unreadable index is deleted before an empty one is written, and failures
                    // here are ignored.
                    File.Delete(AppSettings.GetFavoritesIndexPath());
                }
                catch
                { }
                Doc = new XmlDocument();
                XmlDocument documentNew = new XmlDocument();
                var creator = documentNew.CreateElement("creator");
                documentNew.AppendChild(creator);
                try
                {
                    // The empty index is written to disk and then loaded back into Doc, so Doc and
                    // the file start out the same.
                    documentNew.Save(AppSettings.GetFavoritesIndexPath());       
                    Doc.Load(AppSettings.GetFavoritesIndexPath());       
                }
                catch { }
            }
            //--Создать список узлоб root.XmlChildNodes
            Root = Doc.DocumentElement;
            // Files found in the favourites' folder. Each one the index already names (ignoring
            // case, as adopted names are lower-cased) is removed from this list, so the second
            // loop only adopts files the index does not list.
            var fileList_dtb   = Directory.GetFiles(AppSettings.GetFolder("arhiveinp/"), "*.INPX").ToList();
            List<BaseData> list = new List<BaseData>();
            // Root's children are copied first, because the loop below removes rejected nodes from
            // Root, which would change the list being walked.
            List<XmlElement> rootChilds = new List<XmlElement>();
            foreach (XmlElement child in Root.ChildNodes) 
                rootChilds.Add(child);

            // import_names holds the index names already taken, so a name listed twice yields only
            // one favorite.
            var import_names = new List<string>();
            foreach (XmlElement node in rootChilds)
            {
                string rel = node.InnerText;
                string absolutepath = AppSettings.GetDataFolder() + "arhiveinp/" + rel;
                // For example, with x.inpx and y.inpx in the folder and only x.inpx in the index,
                // x is removed here and the second loop adopts y.
                fileList_dtb.RemoveAll(f => string.Compare(f, absolutepath, true) == 0);
                Base.InpXml xml = new Base.InpXml(absolutepath, false);
                if (xml.Available && 
                    xml.Type != null &&
                    xml.ID != null &&
                    !import_names.Contains(rel))
                {
                    FavoriteData FavoriteNote = new FavoriteData(Doc, node, AppSettings.GetFavoritesIndexPath(), xml);
                    // A favorite whose type equals AppSettings.FileExtension becomes the default;
                    // if several match, the last one met in either loop is kept.
                    if (xml.Type == AppSettings.FileExtension)
                    {
                        setFavoriteData(FavoriteNote);
                    }
                    import_names.Add(rel);
                    Items.Add(FavoriteNote);
                }
                else
                {
                    // A rejected entry loses both its file and its index node, so it is not
                    // checked again on the next start. A repeated name keeps the file, which the
                    // entry taken first holds.
                    try
                    {
                        if (!import_names.Contains(rel)) File.Delete(absolutepath);
                    }
                    catch { }
                    Root.RemoveChild(node);
                }
            }

            foreach (var fname in fileList_dtb)
            {
                var xml = new Base.InpXml(fname, false);
                // The same check as the first loop's: a file needs a type and an ID.
                if (xml.Available && xml.Type != null && xml.ID != null)
                {
                    XmlElement new_root_child = Doc.CreateElement(Command_MenuItemAdd);
                    // Adopted names are stored in lower case; the comparisons above and in Remove
                    // ignore case.
                    new_root_child.InnerText = Path.GetFileName(fname).ToLower();
                    Root.AppendChild(new_root_child);
                    FavoriteData FavoriteNote = new FavoriteData(Doc, new_root_child, AppSettings.GetFavoritesIndexPath(), xml);
                    list.Add(FavoriteNote);
                    if (xml.Type == AppSettings.FileExtension)
                    {
                        setFavoriteData(FavoriteNote);
                    }
                    Items.Add(FavoriteNote);
                }
            }
            if (getFavoriteData() == null)
            {
                // When no default favorite was found, a new one is created with a random name,
                // enabled, given the type AppSettings.FileExtension and an ID equal to the file's
                // base name, and then listed in the index.
                var versionBase = AppSettings.GetDataFolder() + "arhiveinp/" + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".inpx";
                var cfgDocument = new Base.InpXml(versionBase, true);
                cfgDocument.Type = AppSettings.FileExtension;
                cfgDocument.IsEnabled = true;
                cfgDocument.ID = Path.GetFileNameWithoutExtension(versionBase);
                cfgDocument.Save();
                var new_root_child = Doc.CreateElement(Command_MenuItemAdd);
                new_root_child.InnerText = Path.GetFileName(versionBase);
                Root.AppendChild(new_root_child);
                setFavoriteData(new FavoriteData(Doc, new_root_child, AppSettings.GetFavoritesIndexPath(), cfgDocument));
                Items.Add(getFavoriteData());
            }

            // The default favorite is flagged static; the CanExecute checks separately block
            // removing or editing it.
            getFavoriteData().IsStatic = true;

            //--Если избранное не синхронизировано, сохраним--
            if (!getFavoriteData().IsSyncInpx)
            {
                // The default favorite is written only when it is not yet marked as synced, and
                // the flag is set before Save.
                getFavoriteData().IsSyncInpx = true;
                getFavoriteData().Save();
            }

            try
            {
                // The rebuilt index is saved with any error ignored, and the method always returns
                // true.
                Doc.Save(AppSettings.GetFavoritesIndexPath());
            }
            catch { }

            return true;
        }

        //---создать избранное с файлами из архива
        void setFavoriteFolder(FavoriteData fd, bool IsRoot)
        {
            // Loads a whole folder (IsRoot) or single files into fd's file, using the @buffer/
            // folder. A null result from LoadAll ends the call with nothing changed. On success
            // the folder is remembered as lastLoadedFolder, the favorite is marked modified and
            // selected, or selected again, and any loaded file name is opened on the UI context.
            if (fd == null) return;
            var buf = AppSettings.GetFolder("@buffer/");
            Base.BaseLoader ld;
            if (IsRoot)
                ld = new Base.FolderLoader(fd.xml.FileName, buf, false);
            else
                ld = new Base.FileLoader(fd.xml.FileName, buf, false);
            var res = ld.LoadAll(fd.Caption);
            if (res == null) return;
            
            AppSettings.SetValue("lastLoadedFolder", res.Dirname);
            fd.IsModified = true;
            if (Selected == fd)
                SelectionChanged(null,null);
            else
                Selected = fd;

            AppSettings.UiContext.Post( (o) =>
            { 
                if (res.Filename != null)
                {
                    var to = res.Filename.ToString();
                    // The play flag is false here, where AppendFiles passes its own IsPlay.
                    MessageRouter.SendMessage(actType.selected, dataType.OpenFile, to, false, null);
                }
            }, null);
        }
        /// <summary>
        /// Appends entries to the favorite's file, selects the favorite and returns whether any
        /// entry was appended. With isListOfRecords, each path is looked up with _Loadcatalog and
        /// only books add their bookLine; otherwise the strings are appended as they are. For
        /// example, OpenFileArgs with three paths of which two are books appends two lines, opens
        /// the first with play on and returns true.
        /// </summary>
        bool AppendFiles(List<string> fromFav, FavoriteData favorite, bool IsPlay, bool isListOfRecords = true)
        {
            // A null or empty list changes nothing and returns false.
            if (fromFav != null && fromFav.Count > 0)
            {
                List<string> pathlist;
                if (isListOfRecords)
                {
                    pathlist = new List<string>();
                    foreach (var item in fromFav)
                    {
                        var res = _Loadcatalog(item);
                        if (res.IsBook) 
                            pathlist.Add(res.Book.bookLine);
                    }
                }
                else
                    pathlist = fromFav;
                
                // AppendEntry, Save and the selection still run when no path is left; only the
                // return value shows that nothing was appended.
                favorite.xml.AppendEntry(pathlist, false, -1);
                favorite.Save();
                favorite.IsModified = true;
                if (Selected == favorite)
                    SelectionChanged(null,null);
                else
                    Selected = favorite;
                
                // For raw history lines, the first entry is opened even when IsPlay is false, just
                // without playing.
                if (IsPlay || !isListOfRecords)
                {
                    if (pathlist.Count > 0)
                    {
                        AppSettings.UiContext.Post( (o) =>
                        { 
                            // The first line is parsed by Record to get the key to open.
                            string openFile = new Record(pathlist[0]).fullKey;
                            MessageRouter.SendMessage(actType.selected, dataType.OpenFile, openFile, IsPlay, null);
                        }, null);
                        return true;
                    }
                }
                return pathlist.Count > 0;
            }

            return false;
        }
        /// <summary>
        /// Removes records from the selected favorite, or clears it when mode is true. It returns
        /// false when nothing is selected, when the status is none or when the user declines. A
        /// clear always asks; a removal asks only when track is null. Afterwards the favorite is
        /// marked modified and FavBooksDeleted is sent with param, which is null for a clear.
        /// </summary>
        bool DeleteRecords(object param, bool mode, object track = null)
        {
            if (Selected == null || Status == MarkerStatus.none) 
                return false;
            
            if (mode)
            {
                if (MessageBox.Show("Clear favorite [" + Selected.Caption + "] (" + Selected.ChildsCount.ToString() + ") - remove all records?",
                    "Favorites", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return false;
            }
            else if (track == null)
            {
                // param must be a List<Record> here, since its Count is shown in the prompt.
                var list = param as List<Record>;
                 if (MessageBox.Show("Remove records from favorite '" + Selected.Caption + "' (" + list.Count.ToString() + ")?",
                    "Favorites", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return false;
            }
            if (mode)
                (Selected as FavoriteData)?.ClearFolder();
            else
                (Selected as FavoriteData)?.RemoveRecordContent(param);

            Selected.IsModified = true;
            MessageRouter.SendMessage(actType.Execute, dataType.FavBooksDeleted, param, null, null);
            return true;
        }
        #endregion

        #region - Helpers -
        /// <summary>
        /// Wraps each command in list in a WrapLinkcommand that carries source's data, so one
        /// favorite's command can appear under several submenus; CanExecute tells these apart by
        /// wrapData. It returns null when source is null. Every element of list must be a
        /// LinkCommand, because the foreach casts each one.
        /// </summary>
        private static List<object> wrap_command(LinkCommand source, bool checkable, bool clear, ref List<object> list)
        {
            var result = new List<object>();
            if (source == null) 
                return null;

            foreach(LinkCommand item in list)
            {
                WrapLinkcommand sub = new WrapLinkcommand
                {
                    wrapdata = source.data,
                    wrapcomm = item,
                    CanCheck = checkable
                };
                result.Add(sub);
            }
            return result;
        }
        #endregion
    }
}
