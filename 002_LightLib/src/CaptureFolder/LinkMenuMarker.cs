/*
 * Manages the list of sources saved in the sources config XML. It loads them at init, answers bus
 * messages that select, load, unload, add, edit and remove them, and keeps the related menu
 * commands' enablement and headers current. MsgListener is the entry point; its Execute branch
 * opens the editor through Setting, whose callback ValidateAndAdd writes accepted changes into the
 * shared XmlDocument and Items. After a marker selection, RefreshWatchers puts file system
 * watchers on a bound source's folder. Their events count changes, start WaitForQuiet on a task
 * and post ApplyFolderChange to the UI context to re-run selection handling.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;

using LightLib;
using System.Windows.Controls;

namespace CaptureFolder
{
	internal class LinkMenuMarker : BaseMarker
    {
	    /// <summary>
	    /// Both caption commands come from resource lookups in the constructor; `as` leaves a field
	    /// null when the resource is missing or of another type. Their Header is rewritten in the
	    /// CanExecute branch to include the selected source's caption.
	    /// </summary>
	    private LinkCommand firstCaptionCommand;
	    
	    private LinkCommand secondCaptionCommand;
	    
	    private FileSystemWatcher folderWatcher;
	    
	    private FileSystemWatcher fileWatcher;
	    
	    /// <summary>
	    /// Non-null while a burst of folder events is being handled. It is set from a watcher
	    /// thread in OnFolderChanged and cleared on the UI context by ClearRefreshTask, so events
	    /// in between take the other branch.
	    /// </summary>
	    private System.Threading.Tasks.Task refreshTask;
	    
	    /// <summary>
	    /// Counts folder events since the last reset; shared by watcher threads, OnFolderChanged
	    /// and the WaitForQuiet task.
	    /// </summary>
	    private int changeCount;
	    
	    protected override bool CanReSelect
	    {
		    get
		    {
			    return true;
		    }
	    }
	    
	    public LinkMenuMarker()
	    {
		    this.Caption = StringDecoder.StringTable.Decode(-1227806368 ^ -1227814134);
		    this.configName = StringDecoder.StringTable.Decode(1105332838 ^ 1105340440);
		    this.myType = LightLib.dataType.sourceData;
		    this.firstCaptionCommand = this.TryFindResource(StringDecoder.StringTable.Decode(-562862351 ^ -562871185)) as LightLib.LinkCommand;
		    this.secondCaptionCommand = this.TryFindResource(StringDecoder.StringTable.Decode(-1937235365 ^ -1937244013)) as LightLib.LinkCommand;
	    }
	    
	    /// <summary>
	    /// Builds this marker's menu entries. The leading separator is added only when earlier
	    /// entries exist (existingCount &gt; 0), so a menu that starts with these items does not
	    /// open with a separator. A resource that is not found is added as null.
	    /// </summary>
	    protected override System.Collections.Generic.List<object> getCommandList(int existingCount)
	    {
		    System.Collections.Generic.List<object> list = new System.Collections.Generic.List<object>();
		    if (existingCount > 0)
		    {
			    list.Add(new Separator());
		    }
		    list.Add(this.TryFindResource(StringDecoder.StringTable.Decode(-363812523 ^ -363820101)));
		    list.Add(this.TryFindResource(StringDecoder.StringTable.Decode(-1937235365 ^ -1937243839)));
		    list.Add(this.TryFindResource(StringDecoder.StringTable.Decode(-1035557311 ^ -283341746 ^ 760875153)));
		    list.Add(this.TryFindResource(StringDecoder.StringTable.Decode(1195784052 ^ 1195775420)));
		    list.Add(new Separator());
		    list.Add(this.TryFindResource(StringDecoder.StringTable.Decode(1132449093 ^ 1132457595)));
		    return list;
	    }
	    
	    public override void MsgListener(LightLib.Message mes)
	    {
		    // The base handler runs first, so the switch below sees any state it changed.
		    base.MsgListener(mes);
		    object param = mes.param;
		    LightLib.actType action = mes.action;
		    LightLib.dataType data;
		    switch (action)
		    {
		        case LightLib.actType.init:
		        {
			        // Only a source-data init loads the config; init messages for other data are
			        // ignored here.
			        if (mes.data != LightLib.dataType.sourceData)
			        {
				        break;
			        }
			        mes.result = this.initConfig(false);
		            break;
		        }
		        case LightLib.actType.selectedMarker:
		        {
			        // IsSelectionMode stays true while Status and Selected change below and is
			        // reset before RefreshWatchers, so the watchers follow the final selection.
			        this.IsSelectionMode = true;
			        data = mes.data;
			        switch (data)
			        {
			            case LightLib.dataType.sourceData:
			            {
				            // A null param makes the marker active, any other value selected. The
				            // load is sent only when something is selected, passing CanLoadFilter
				            // along.
				            this.Status = ((param == null) ? LightLib.MarkerStatus.active : LightLib.MarkerStatus.selected);
				            if (this.Selected != null)
				            {
					            MessageBus.MessageRouter.SendMessage(LightLib.actType.load, LightLib.dataType.sourceData, this.Selected, this.CanLoadFilter, null);
				            }
				            break;
			            }
			            case LightLib.dataType.favoriteData:
			            {
				            // Choosing a favorite clears this marker's selection, which also stops
				            // the watchers below. The source's ID stays saved, so the next start opens it
				            // before the favorite, which reads its books through it.
				            string sourceId = SettingsStore.AppSettings.GetValue(this.configName);
				            this.Status = LightLib.MarkerStatus.none;
				            this.Selected = null;
				            SettingsStore.AppSettings.SetValue(this.configName, sourceId);
				            break;
			            }
			            case LightLib.dataType.filterData:
			            {
				            // Three outcomes: no source gives none, a source with a null param
				            // gives active, otherwise selected.
				            if (this.Selected == null)
				            {
					            this.Status = LightLib.MarkerStatus.none;
				            }
				            else if (param == null)
				            {
					            this.Status = LightLib.MarkerStatus.active;
				            }
				            else
				            {
					            this.Status = LightLib.MarkerStatus.selected;
				            }
				            break;
			            }
			        }
			        this.IsSelectionMode = false;
			        this.RefreshWatchers();
		            break;
		        }
		        case LightLib.actType.unload:
		        {
			        // Unloading source data drops the selection. Unloading a filter only demotes
			        // the status back to active, and only while a source is still selected. Any
			        // other data is ignored.
			        data = mes.data;
			        if (data != LightLib.dataType.sourceData)
			        {
				        if (data != LightLib.dataType.filterData || this.Selected == null)
				        {
					        break;
				        }
				        this.Status = LightLib.MarkerStatus.active;
			        }
			        else
			        {
				        this.Selected = null;
			        }
		            break;
		        }
		        case LightLib.actType.CanExecute:
		        {
			        data = mes.data;
			        switch (data)
			        {
			            // AddSource and AddBindFolder reach the shared mes.result = true after the
			            // switch. The cases that return early skip it, and unlisted data leaves
			            // mes.result untouched.
			            case LightLib.dataType.AddSource:
			            {
				            break;
			            }
			            case LightLib.dataType.RemoveSource:
			            case LightLib.dataType.PropSource:
			            case LightLib.dataType.UnloadSource:
			            {
				            // Remove, properties and unload are enabled only while the list box
				            // has a selected item. The returns below keep this result from being
				            // replaced by the shared true after the switch.
				            mes.result = (this.lbox != null && this.lbox.SelectedItem != null);
				            if (this.Selected != null)
				            {
					            // Headers are rebuilt on every query so they track the current
					            // selection's caption; with no selection they fall back to fixed
					            // text.
					            this.secondCaptionCommand.Header = StringDecoder.StringTable.Decode(81194736 >> 2 ^ 20289748) + this.Selected.Caption + StringDecoder.StringTable.Decode(-311662192 >> 1 ^ -155838648);
					            this.firstCaptionCommand.Header = StringDecoder.StringTable.Decode(2085310159 ^ 2085317961) + this.Selected.Caption + StringDecoder.StringTable.Decode(1262098729 ^ 1262107305);
					            return;
				            }
				            this.secondCaptionCommand.Header = StringDecoder.StringTable.Decode((-2095262960 - -85908463) ^ -2009363101);
				            this.firstCaptionCommand.Header = StringDecoder.StringTable.Decode(-439295952 ^ 2002542843 ^ -1836276977);
				            return;
			            }
			            case LightLib.dataType.ItemSource:
			            {
				            mes.result = true;
				            return;
			            }
			            default:
			            {
				            if (data != LightLib.dataType.AddBindFolder)
				            {
					            return;
				            }
				            break;
			            }
			        }
			        mes.result = true;
		            break;
		        }
		        case LightLib.actType.Execute:
		        {
			        data = mes.data;
			        switch (data)
			        {
			            // Add, bind-folder and property requests all open the editor through
			            // Setting after the switch, which receives the original mes.data as its
			            // mode.
			            case LightLib.dataType.AddSource:
			            case LightLib.dataType.PropSource:
			            {
				            break;
			            }
			            case LightLib.dataType.RemoveSource:
			            {
				            this.Remove();
				            return;
			            }
			            case LightLib.dataType.UnloadSource:
			            {
				            // Other listeners are told to unload the source data, then this
				            // marker's own selection is cleared.
				            MessageBus.MessageRouter.SendMessage(LightLib.actType.unload, LightLib.dataType.sourceData, null, null, null);
				            this.Selected = null;
				            return;
			            }
			            case LightLib.dataType.ItemSource:
			            {
				            // Choosing the already selected item again re-runs SelectionChanged. A
				            // different item replaces the selection; an owner that is not BaseData
				            // becomes null.
				            LightLib.BaseData baseData = mes.Owner as LightLib.BaseData;
				            if (this.Selected == baseData)
				            {
					            this.SelectionChanged(null, null);
				            }
				            else
				            {
					            this.Selected = baseData;
				            }
				            return;
			            }
			            default:
			            {
				            if (data != LightLib.dataType.AddBindFolder)
				            {
					            return;
				            }
				            break;
			            }
			        }
			        this.Setting(mes.data);
		            break;
		        }
		        case LightLib.actType.Request:
		        {
			        // Answers only when a source is selected, setting Handled alongside the
			        // result.
			        if (mes.data == LightLib.dataType.CurrentCatalog && this.Selected != null)
			        {
				        mes.result = this.Selected.Catalog;
				        mes.Handled = true;
			        }
			        break;
		        }
		    }
	    }
	    
	    /// <summary>
	    /// Loads the sources config into Doc and wraps each matching element as a SourceData in
	    /// Items. It returns true on every path that does not throw.
	    /// </summary>
	    protected override bool initMarkers()
	    {
		    this.Doc = new XmlDocument();
		    try
		    {
			    // If the first load fails with XmlException, it is retried through a StreamReader
			    // that detects the encoding from a byte-order mark. If that also fails, or the
			    // first load fails any other way, Doc becomes null.
			    this.Doc.Load(SettingsStore.AppSettings.GetSourcesConfigPath());
		    }
		    catch (XmlException)
		    {
			    try
			    {
				    using (System.IO.StreamReader @in = new StreamReader(SettingsStore.AppSettings.GetSourcesConfigPath(), true))
				    {
					    this.Doc.Load(@in);
				    }
			    }
			    catch
			    {
				    this.Doc = null;
			    }
		    }
		    catch (Exception)
		    {
			    this.Doc = null;
		    }
		    if (this.Doc == null)
		    {
			    // With no usable document, a fresh one holding just a root element is saved over
			    // the config path and reloaded, so an unreadable file is replaced by an empty
			    // source list.
			    this.Doc = new XmlDocument();
			    XmlDocument doc2 = new XmlDocument();
			    XmlElement documentElement = doc2.CreateElement(StringDecoder.StringTable.Decode(-1424125808 >> 3 ^ -178023942));
			    doc2.AppendChild(documentElement);
			    doc2.Save(SettingsStore.AppSettings.GetSourcesConfigPath());
			    this.Doc.Load(SettingsStore.AppSettings.GetSourcesConfigPath());
		    }
		    this.Root = this.Doc.DocumentElement;
		    // GetElementsByTagName matches the section name at any depth under the root, in
		    // document order. The finally disposes the enumerator when it implements IDisposable.
		    System.Collections.IEnumerator enumerator = this.Root.GetElementsByTagName(LightLib.SourceData.SectionName).GetEnumerator();
		    try
		    {
			    while (enumerator.MoveNext())
			    {
				    XmlElement section = (XmlElement)enumerator.Current;
				    LightLib.SourceData item = new LightLib.SourceData(this.Doc, section, SettingsStore.AppSettings.GetSourcesConfigPath());
				    this.Items.Add(item);
			    }
		    }
		    finally
		    {
			    System.IDisposable disposable = enumerator as System.IDisposable;
			    if (disposable != null)
			    {
				    disposable.Dispose();
			    }
		    }
		    if (this.Items.Count == 0)
		    {
			    this.ItemsUpdate(null, null);
		    }
		    return true;
	    }
	    
	    /// <summary>
	    /// Opens the editor on a fresh SourceData rather than on the selected item. For PropSource
	    /// the selection's values are copied into it; for AddBindFolder it is flagged as bound.
	    /// Items and the document change only when ValidateAndAdd, wired as TryCompleted, accepts
	    /// the edit.
	    /// </summary>
	    protected override void Setting(LightLib.dataType setType)
	    {
		    LinkMenuMarker.SourceSettingContext context = new LinkMenuMarker.SourceSettingContext();
		    context.owner = this;
		    context.mode = setType;
		    context.source = new LightLib.SourceData();
		    context.source.Mode = context.mode;
		    if (context.mode == LightLib.dataType.PropSource)
		    {
			    context.source.CopyFrom(this.Selected);
		    }
		    if (context.mode == LightLib.dataType.AddBindFolder)
		    {
			    context.source.IsBind = true;
		    }
		    context.source.TryCompleted = new Func<bool>(context.ValidateAndAdd);
		    MessageBus.MessageRouter.SendMessage(LightLib.actType.settingOpen, LightLib.dataType.sourceData, context.source, null, null);
	    }
	    
	    protected override void Remove()
	    {
		    // The confirmation defaults to No. On Yes the source removes itself, is taken out of
		    // Items, and the UnloadSource command is sent, the same command MsgListener's Execute
		    // branch handles.
		    if (MessageBox.Show(this.Selected.Caption + StringDecoder.StringTable.Decode(-798637235 ^ -798629707), StringDecoder.StringTable.Decode(406859924 ^ 406852794), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
		    {
			    this.Selected.RemoveSelf();
			    this.Items.Remove(this.Selected);
			    MessageBus.MessageRouter.SendMessage(LightLib.actType.Execute, LightLib.dataType.UnloadSource, null, null, null);
		    }
	    }
	    
	    private FileSystemWatcher GetFolderWatcher()
	    {
		    return this.folderWatcher;
	    }
	    
	    private void SetFolderWatcher(FileSystemWatcher value)
	    {
		    this.folderWatcher = value;
	    }
	    
	    private FileSystemWatcher GetFileWatcher()
	    {
		    return this.fileWatcher;
	    }
	    
	    private void SetFileWatcher(FileSystemWatcher value)
	    {
		    this.fileWatcher = value;
	    }
	    
	    /// <summary>
	    /// Keeps the watchers in step with the selection: a bound source whose folder exists gets a
	    /// pair of recursive watchers, and anything else releases both.
	    /// </summary>
	    protected void RefreshWatchers()
	    {
		    if (this.Selected != null && this.Selected.IsBind)
		    {
			    string bindFolder = (this.Selected as LightLib.SourceData).BindFolder;
			    // When the bound folder does not exist, the existing watchers are left as
			    // they are.
			    if (!Directory.Exists(bindFolder))
			    {
				    return;
			    }
			    // The path comparison ignores case, so reselecting a source bound to the same
			    // folder keeps the running watchers.
			    if (this.GetFolderWatcher() != null && string.Compare(this.GetFolderWatcher().Path, bindFolder, true) == 0)
			    {
				    return;
			    }
			    // Both old watchers are stopped and disposed before their replacements are
			    // created.
			    FileSystemWatcher oldFolderWatcher = this.GetFolderWatcher();
			    if (oldFolderWatcher != null)
			    {
				    releaseWatcher(oldFolderWatcher);
			    }
			    FileSystemWatcher oldFileWatcher = this.GetFileWatcher();
			    if (oldFileWatcher != null)
			    {
				    releaseWatcher(oldFileWatcher);
			    }
			    // The first watcher reacts to directory changes and writes. The second, limited by
			    // its filter, reacts to file renames, size changes and writes. Both feed
			    // OnFolderChanged.
			    this.SetFolderWatcher(new FileSystemWatcher(bindFolder));
			    this.GetFolderWatcher().Changed += this.OnFolderChanged;
			    this.GetFolderWatcher().Created += this.OnFolderChanged;
			    this.GetFolderWatcher().Deleted += this.OnFolderChanged;
			    this.GetFolderWatcher().NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
			    this.GetFolderWatcher().IncludeSubdirectories = true;
			    this.GetFolderWatcher().EnableRaisingEvents = true;
			    this.SetFileWatcher(new FileSystemWatcher(bindFolder));
			    this.GetFileWatcher().Renamed += this.OnFolderChanged;
			    this.GetFileWatcher().Changed += this.OnFolderChanged;
			    this.GetFileWatcher().Created += this.OnFolderChanged;
			    this.GetFileWatcher().Deleted += this.OnFolderChanged;
			    this.GetFileWatcher().NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
			    this.GetFileWatcher().Filter = StringDecoder.StringTable.Decode(649354905 ^ 254580550 ^ 697888181);
			    this.GetFileWatcher().IncludeSubdirectories = true;
			    this.GetFileWatcher().EnableRaisingEvents = true;
		    }
		    else
		    {
			    // With no bound selection both watchers are released and cleared, so the next
			    // bound selection always builds new ones.
			    FileSystemWatcher oldFolderWatcher = this.GetFolderWatcher();
			    if (oldFolderWatcher != null)
			    {
				    releaseWatcher(oldFolderWatcher);
			    }
			    FileSystemWatcher oldFileWatcher = this.GetFileWatcher();
			    if (oldFileWatcher != null)
			    {
				    releaseWatcher(oldFileWatcher);
			    }
			    this.SetFileWatcher(null);
			    this.SetFolderWatcher(null);
		    }
	    }
	    
	    /// <summary>Stops a watcher's events and releases it.</summary>
	    static void releaseWatcher(FileSystemWatcher watcher)
	    {
		    watcher.EnableRaisingEvents = false;
		    watcher.Dispose();
	    }

	    private void OnFolderChanged(object sender, FileSystemEventArgs e)
	    {
		    // Events under the config directory are ignored. A null ConfigDir is replaced by a NUL
		    // string because StartsWith throws on null.
		    if (e.FullPath.StartsWith(SettingsStore.AppSettings.ConfigDir ?? "\0", StringComparison.OrdinalIgnoreCase))
		    {
			    return;
		    }
		    // Events are dropped while the bus reports setting mode.
		    if ((bool)MessageBus.MessageRouter.SendMessage(LightLib.actType.Request, LightLib.dataType.SettingMode, null, null, null))
		    {
			    return;
		    }
		    // The first event of a burst starts WaitForQuiet and posts ApplyFolderChange to the UI
		    // context at once. Later events, while refreshTask is still set, invoke the changed
		    // callback and reset changeCount instead.
		    this.changeCount++;
		    if (this.refreshTask == null)
		    {
			    this.refreshTask = new System.Threading.Tasks.Task(new Action(this.WaitForQuiet));
			    this.refreshTask.Start();
			    SettingsStore.AppSettings.UiContext.Post(new System.Threading.SendOrPostCallback(this.ApplyFolderChange), null);
			    return;
		    }
		    SettingsStore.AppSettings.GetChangedCallback()();
		    this.changeCount = 0;
	    }
	    
	    /// <summary>
	    /// Returns only after a check finds the UI not busy and no events counted since the last
	    /// reset. A busy check, or one that finds new events, sleeps 1.5 seconds and zeroes the
	    /// count. Example: one event sets changeCount to 1; the first idle check sleeps and resets
	    /// it to 0; if nothing arrives during those 1.5 seconds, the next check ends the loop.
	    /// </summary>
	    private void WaitForQuiet()
	    {
		    LinkMenuMarker.BusyState busyState = new LinkMenuMarker.BusyState();
		    while (true)
		    {
			    busyState.isBusy = false;
			    // Send runs QueryBusy synchronously on the UI context, so isBusy is already set
			    // when it is read below.
			    SettingsStore.AppSettings.UiContext.Send(new System.Threading.SendOrPostCallback(busyState.QueryBusy), null);
			    if (busyState.isBusy)
			    {
				    System.Threading.Thread.Sleep(1500);
				    this.changeCount = 0;
			    }
			    else
			    {
				    if (this.changeCount <= 0)
				    {
					    break;
				    }
				    System.Threading.Thread.Sleep(1500);
				    this.changeCount = 0;
			    }
		    }
	    }
	    
	    /// <summary>
	    /// Runs on the UI context. ClearRefreshTask is posted rather than called, so refreshTask
	    /// stays set until this callback finishes and the UI loop reaches the posted item. The
	    /// selection is flagged IsModified before SelectionChanged is re-run.
	    /// </summary>
	    private void ApplyFolderChange(object p)
	    {
		    SettingsStore.AppSettings.UiContext.Post(new System.Threading.SendOrPostCallback(this.ClearRefreshTask), null);
		    if (this.Selected != null)
		    {
			    this.Selected.IsModified = true;
		    }
		    this.SelectionChanged(null, null);
	    }
	    
	    private void ClearRefreshTask(object p)
	    {
		    this.refreshTask = null;
	    }
	    
	    /// <summary>
	    /// Carries the busy answer from the UI context back to the WaitForQuiet thread.
	    /// </summary>
	    private sealed class BusyState
	    {
		    public bool isBusy;
		    
		    internal void QueryBusy(object p)
		    {
			    this.isBusy = (bool)MessageBus.MessageRouter.SendMessage(LightLib.actType.Request, LightLib.dataType.IsBusy, null, null, null);
		    }
	    }

	    /// <summary>
	    /// Holds what the editor callback needs: the owning marker, the edited copy and the mode
	    /// the editor was opened in.
	    /// </summary>
	    private sealed class SourceSettingContext
	    {
		    public LinkMenuMarker owner;

		    public LightLib.SourceData source;

		    public LightLib.dataType mode;
		    
		    /// <summary>
		    /// Rejects a caption that matches an existing item when case is ignored, except when
		    /// editing the selected item itself. For example, adding "books" beside "Books" fails,
		    /// while keeping "Books" on the selected "Books" passes. Returns false after the
		    /// warning and true once the change is applied.
		    /// </summary>
		    internal bool ValidateAndAdd()
		    {
			    System.Collections.Generic.IEnumerator<LightLib.BaseData> enumerator = this.owner.Items.GetEnumerator();
			    try
			    {
				    while (enumerator.MoveNext())
				    {
					    LightLib.BaseData baseData = enumerator.Current;
					    if (string.Compare(baseData.Caption, this.source.Caption, true) == 0)
					    {
						    if (this.mode != LightLib.dataType.PropSource || baseData != this.owner.Selected)
						    {
							    MessageBox.Show(this.source.Caption + StringDecoder.StringTable.Decode(-311662192 >> 1 ^ -155814076), StringDecoder.StringTable.Decode(-1170865660 << 3 ^ -776973280), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
							    return false;
						    }
					    }
				    }
			    }
			    finally
			    {
				    if (enumerator != null)
				    {
					    enumerator.Dispose();
				    }
			    }
			    // A new source's section is appended under Root before the edited values are
			    // copied in, so the item added to Items is backed by an element in the shared
			    // document.
			    if (this.mode == LightLib.dataType.AddSource || this.mode == LightLib.dataType.AddBindFolder)
			    {
				    LightLib.SourceData sourceData = new LightLib.SourceData(this.owner.Doc, null, SettingsStore.AppSettings.GetSourcesConfigPath());
				    this.owner.Root.AppendChild(sourceData.section);
				    sourceData.CopyFrom(this.source);
				    this.owner.Items.Add(sourceData);
				    this.owner.lbox.ScrollIntoView(sourceData);
			    }
			    // Edits copy the values back into the selected item, then refresh the list.
			    if (this.mode == LightLib.dataType.PropSource)
			    {
				    this.owner.Selected.CopyFrom(this.source);
				    this.owner.ItemsUpdate(null, null);
			    }
			    return true;
		    }
	    }
    }
}
