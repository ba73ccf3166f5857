/*
 * Presents a library's source tabs, search boxes, a preview row and author/series popup menus, and
 * links them to the rest of the application through MessageRouter. The constructor registers the
 * instance with the router, so incoming messages reach MsgListener. MsgListener switches on the
 * action and data kind to reload tabs, jump to an author or series, open a file's entry, toggle
 * the preview or recolor the search controls. Splitter sizes and the selected tab are read from
 * AppSettings at start-up and written back on every change. Setting Data runs InitData, and
 * setting Authors refreshes the book count line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GridHelpers;
using AppSettings = SettingsStore.AppSettings;
using MessageRouter = MessageBus.MessageRouter;

namespace LightLib
{
	///<summary> Source View Control </summary>
	public partial class ViewSourceModel : UserControl, INotifyPropertyChanged, ILinker
	{
		/// <summary>
		/// Popup list of the selected item's authors, taken from the "authorMenu" resource in
		/// Init_Start. Its Tag holds the item from the last BaseItem selection, and
		/// AuthorButton_Click builds the entries from it.
		/// </summary>
		private ContextMenu authorMenu;
		private ContextMenu seriaMenu;
		/// <summary>
		/// Set when the author menu closes while the pointer is still on the button.
		/// AuthorButton_Click then takes its close branch for the click that closed the menu,
		/// instead of reopening it.
		/// </summary>
		private bool hitAuthor;
		private bool hitSeria;
		/// <summary>
		/// True while a tab loads and its saved selection is restored. While it is set,
		/// GenreBox_SelectedItemChanged does not overwrite the saved author and series settings.
		/// </summary>
		private bool genreRestoring;
		/// <summary>
		/// Reentrancy guard for TreeViewItem_RequestBringIntoView, whose own BringIntoView call
		/// raises the same routed event again.
		/// </summary>
		private bool itemFocus;

		/// <summary>
		/// Tab whose collection LoadTab last requested; it stays null until a tab has loaded while
		/// Data is set.
		/// </summary>
		private LibTabItem currentTab { get; set; }

		/// <summary>
		/// Controls that SetSearchBackground recolors together.
		/// </summary>
		private List<Control> SearchControls { get; set; }

		public ViewSourceModel()
		{
			// This registration is what delivers router messages to MsgListener for this instance.
			MessageRouter.Register(this);

			InitializeComponent();

			// With no saved width, the default NaN makes the GridLength constructor throw, and the
			// width from the XAML is kept.
			try { sourceTabColumn.Width = new GridLength(AppSettings.ReadDouble("sourceTab_ActualWidth", Double.NaN)); } catch { }

			// Any failure applying the saved index is ignored, and the XAML selection stays.
			try { sourceTab.SelectedIndex = AppSettings.ReadInt("sourceTab_SelectedIndex", 0); } catch { }

			SearchControls = new List<Control>()
			{
				findListBox,
				searchBookBox,
				authorShiftText,
				searchAuthorBox,
				authorsBox,
				genreBox,
				searchSeriaBox,
				seriesBox,
				languageBox,
				catalogBox,
			};

			this.Loaded += (a, b) => Init_Start();
		}

		///<summary> Tabs and context menus </summary>
		private void Init_Start()
		{
			// Like the column width, a missing height defaults to NaN; the constructor throws and
			// the XAML height is kept.
			try { previewRow.Height = new GridLength(AppSettings.ReadDouble("viewer_MaxHeight", Double.NaN)); } catch { }

			foreach (LibTabItem tab in sourceTab.Items)
				tab.init();

			// The same tab objects are sent in a MenuList message and also bound as the tab
			// strip's context menu items.
			var tabs = new object[ sourceTab.Items.Count ];
			sourceTab.Items.CopyTo(tabs, 0);
			MessageRouter.SendMessage(actType.MenuList, dataType.Tabs, tabs, null, null);
			LibTabsGrid.ContextMenu.ItemsSource = tabs;

			authorMenu = FindResource("authorMenu") as ContextMenu;
			authorMenu.Closed += AuthorMenu_Closed;
			// PlacementTarget positions the popup relative to the button; AuthorButton_Click later
			// shifts it left by its own width.
			authorMenu.PlacementTarget = authorButton;

			seriaMenu = FindResource("seriaMenu") as ContextMenu;
			seriaMenu.Closed += SeriaMenu_Closed;
			seriaMenu.PlacementTarget = seriaButton;
		}

		/// <summary>
		/// Unchecks the button and records whether the pointer is still over it. If it is, the
		/// click that closed the menu arrives next with hitAuthor true, so the menu stays closed.
		/// </summary>
		private void AuthorMenu_Closed(object sender, RoutedEventArgs e)
		{
			authorButton.IsChecked = false;
			hitAuthor = authorButton.IsMouseOver;
		}

		private void SeriaMenu_Closed(object sender, RoutedEventArgs e)
		{
			seriaButton.IsChecked = false;
			hitSeria = seriaButton.IsMouseOver;
		}

		///<summary> Messages </summary>
		public void MsgListener(Message msg)
		{
			actType action = msg.action;
			switch (action)
			{

				case actType.ShowViewer:
					// A dependency property only raises its callback on a change, so resetting to
					// null first forces InitData to run even when the same BaseData is sent again.
					Data = null;
					Data = msg.param as BaseData;
					nullDataGrid.Visibility = Data == null ? Visibility.Visible : Visibility.Collapsed;
					break;

				case actType.init:
					if (msg.data == dataType.Model)
					{
						// The parameter must be a bool. True hides the preview with Hidden, which
						// keeps its layout space. The change is posted to the UI context.
						var arg = (bool)msg.param;

						AppSettings.UiContext.Post((a) =>
						{
							preview.Visibility = arg ? Visibility.Hidden : Visibility.Visible;
						}, null);
					}

					break;

				case actType.Execute:
					switch (msg.data)
					{
						case dataType.FavBooksDeleted:

							// The current tab is reloaded after the load message is sent, so its
							// collection is requested again.
							Data.IsSilentInit = true;
							MessageRouter.SendMessage(actType.load, dataType.FavBooksDeleted, Data, null, null);
							LoadTab(actType.load, currentTab);
							break;

						case dataType.history:
							sourceTab.SelectedItem = listTab;
							searchBookBox.Clear();
							break;

						case dataType.gotoAuthor:
							sourceTab.SelectedItem = authorTab;
							// Clears any author filter before the author is looked up by key in
							// the freshly loaded collection.
							SearchAuthorClear_Click(null, null);

							var currentAuthors = msg.Owner as Record;

							// Selecting the tab loads its collection synchronously through
							// LoadTab, so currentTab is already the author tab here.
							currentTab.SelectedIndex = currentTab.collection.IndexByKey<string>(msg.InternalParameter.ToString());

							if (currentAuthors != null)
								MessageRouter.SendMessage(actType.ShowRecord, dataType.currentData, currentAuthors, null, null);
							break;

						case dataType.gotoSeria:
							// The series tab is flagged visible before it is selected.
							// IsVisiblingChanged also posts a selection of this tab once the tab
							// is loaded.
							seriesTab.IsVisibling = true;
							sourceTab.SelectedItem = seriesTab;
							SearchSeriaClear_Click(null, null);

							var ser = msg.Owner as Record;

							// As in the author case, this relies on selecting the tab having
							// already made currentTab the series tab.
							currentTab.SelectedIndex = currentTab.collection.IndexOfSeria(msg.InternalParameter.ToString());

							if (ser != null)
								MessageRouter.SendMessage(actType.ShowRecord, dataType.currentData, ser, null, null);
							break;

						case dataType.IsShowCopies:
						case dataType.IsSeriesShow:
							// Both settings change what the collections contain, so the selected
							// tab is unloaded and loaded again.
							InitData();

							break;
					}
					break;

				case actType.CanExecute:
					// While the control is visible, each clear button is enabled exactly when its
					// box has text.
					if (IsVisible)
					{
						searchClearButton.IsEnabled = !String.IsNullOrEmpty(searchAuthorBox?.Text);
						seriaSearchButton.IsEnabled = !String.IsNullOrEmpty(searchSeriaBox?.Text);
						searchbookClearButton.IsEnabled = !String.IsNullOrEmpty(searchBookBox?.Text);
					}

					break;

				case actType.selected:
					switch (msg.data)
					{
						case dataType.BaseItem:
							// authorMenu stays null until Init_Start runs, so selections made
							// before Loaded are ignored. Both menus receive the same item as their
							// Tag.
							if (authorMenu != null)
							{
								authorMenu.Tag = msg.param;
								seriaMenu.Tag = msg.param;

								BookSelected(msg.param as BookItem);
							}
							break;

						case dataType.OpenFile:
							// The list tab state is reset and library mode requested. Then the
							// list tab is selected, with the change callback invoked before and
							// after, so its LoadTab fills Authors before the lookup below.
							AppSettings.ResetTabState(listTab);
							MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode, null, null, null);
							AppSettings.GetChangedCallback().Invoke();
							sourceTab.SelectedItem = listTab;
							AppSettings.GetChangedCallback().Invoke();

							var name = msg.param.ToString();
							// When param1 is not a bool, for instance null, scrTo defaults to true
							// and reader mode follows.
							var scrTo = msg.param1 is bool ? ( bool )msg.param1 : true;

							var b = Authors?.FindByKey(name);
							if (b == null)
							{
								// The result tells the sender whether the key was found in the
								// current authors.
								msg.result = false;
								return;
							}

							MessageRouter.SendMessage(actType.selected, dataType.LibCollection, b, null, null);
							if (scrTo)
								AppSettings.UiContext.Post((a) => MessageRouter.SendMessage(actType.Modes, dataType.ReaderMode, null, null, null), null);
							msg.result = true;
							return;

					}

					break;

				case actType.properties:
					if (msg.data == dataType.PropBackground)
						SetSearchBackground(msg.param as Brush);
					break;
			}
		}

		///<summary> Books count of the current authors </summary>
		private void UpdateBookInfo()
		{
			// Shows "books / authors", for example "12 / 3" for 12 ordered books among 3 authors.
			// A null or empty book list gives an empty text, because a null count compares as not
			// greater than 0. The selected-book text is cleared every time.
			if (Authors == null)
			{
				bookInfoBox.Visibility = Visibility.Collapsed;
			}
			else
			{
				int? count = Authors.booksOrderList?.Count();
				if (count > 0)
					bookInfoBox.Text = string.Concat(count.ToString(), " / ", Authors?.AuthorsCount.ToString(), "");
				else
					bookInfoBox.Text = "";
				bookInfoBox.Visibility = Visibility.Visible;
			}
			bookSelectedBox.Text = "";
		}

		/// <summary> Scroll to the author typed in the shift box </summary>
		private void AuthorShiftText_Changed(object s, EventArgs e)
		{
			// Empty text or no author list does nothing. A match is sent as a scrollAuthor
			// request, and any exception from the lookup is ignored.
			var text = s is TextBox ? (s as TextBox).Text : null;
			if (string.IsNullOrEmpty(text)) return;
			if (Authors == null) return;

			try
			{
				var author = Authors.FindAuthor(text);
				if (author != null)
					MessageRouter.SendMessage(actType.Request, dataType.scrollAuthor, author, null, null);
			}
			catch { }
		}

		/// <summary> Scroll to selected item after load </summary>
		private void ListBox_Loaded(object s, RoutedEventArgs e)
		{
			var lb = s as ListBox;
			// With SelectedIndex -1 the indexer throws, and the catch skips scrolling. The handler
			// removes itself, so it runs once for each subscription made in List_SelectionChanged.
			try { lb.ScrollIntoView(lb.Items[ lb.SelectedIndex ]); } catch { }
			lb.Loaded -= ListBox_Loaded;
		}

		/// <summary> Selection </summary>
		private void GenreBox_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Turns the tree's old and new values into SelectionChangedEventArgs that hold only
			// LibItem values, so List_SelectionChanged treats tree and list selections alike.
			var o = new List<object>();
			var n = new List<object>();
			if (e.OldValue != null && e.OldValue is LibItem)
				o.Add(e.OldValue);
			if (e.NewValue != null && e.NewValue is LibItem)
				n.Add(e.NewValue);
			if (e.NewValue != null)
			{
				if (e.NewValue is LibCollection)
				{
					// Outside a restore, selecting a collection node saves its caption under
					// configName plus "Author" and clears the series key. For example, configName
					// "g" writes "gAuthor" and "gSerie".
					if (!genreRestoring)
					{
						var lib = e.NewValue as LibCollection;
						AppSettings.SetValue(lib.configName + "Author", lib.Caption);
						AppSettings.SetValue(lib.configName + "Serie", "");
					}
				}
			}

			var x = new SelectionChangedEventArgs(Selector.SelectionChangedEvent, o, n);
			List_SelectionChanged(sender, x);
		}

		///<summary> Get / Set Authors </summary>
		public AuthorsCollection Authors
		{
			get { return ( AuthorsCollection )GetValue(AuthorsProperty); }
			set { SetValue(AuthorsProperty, value); }
		}
		/// <summary>
		/// Every change, including to null, refreshes the count line through OnAuthorsChanged.
		/// </summary>
		public static readonly DependencyProperty AuthorsProperty =
			DependencyProperty.Register("Authors", typeof(AuthorsCollection), typeof(ViewSourceModel), new PropertyMetadata(null, OnAuthorsChanged));

		/// <summary> Init Properties </summary>
		private static void OnAuthorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) 
			=> (d as ViewSourceModel).UpdateBookInfo();

		///<summary> Get / Set Data Context</summary>
		public BaseData Data
		{
			get { return ( BaseData )GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		/// <summary>
		/// Any change of Data, including to null, runs InitData.
		/// </summary>
		public static readonly DependencyProperty DataProperty =
			DependencyProperty.Register("Data", typeof(BaseData), typeof(ViewSourceModel), new PropertyMetadata(null, (a, b) => (a as ViewSourceModel).InitData()));

		public Record previewRecord
		{
			get { return ( Record )GetValue(previewRecordProperty); }
			set { SetValue(previewRecordProperty, value); }
		}

		public static readonly DependencyProperty previewRecordProperty =
			DependencyProperty.Register("previewRecord", typeof(Record), typeof(ViewSourceModel), new PropertyMetadata(null));

		public List<Record> checkedList
		{
			get { return ( List<Record> )GetValue(checkedListProperty); }
			set { SetValue(checkedListProperty, value); }
		}

		public static readonly DependencyProperty checkedListProperty =
			DependencyProperty.Register("checkedList", typeof(List<Record>), typeof(ViewSourceModel), new PropertyMetadata(null));

		public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

		public bool SetProperty<T>(ref T field, T value, string propName)
		{
			// Returns true only when the value differs and the event was raised. An equal value
			// leaves the field untouched and returns false.
			if (!EqualityComparer<T>.Default.Equals(field, value))
			{
				field = value;
				if (PropertyChanged != null)
					PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
				else
					return false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Saved on each resize and read back in the constructor.
		/// </summary>
		private void SourceTab_SizeChanged(object sender, SizeChangedEventArgs e) 
			=> AppSettings.SetValue("sourceTab_ActualWidth", sourceTabColumn.ActualWidth);

		#region unsort

		private void GenreBox_StatusChanged(object sender, EventArgs e)
		{
			// Runs once the genre tree has generated its containers, then unsubscribes. It
			// restores the saved group at GroupIndex and the child at SelectedIndex.
			if (genreBox.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return;
			genreBox.ItemContainerGenerator.StatusChanged -= GenreBox_StatusChanged;

			TreeViewItem targetItem;
			// A GroupIndex the generator cannot resolve ends the restore here.
			try { targetItem = genreBox.ItemContainerGenerator.ContainerFromIndex(currentTab.GroupIndex) as TreeViewItem; } catch { return; }
			if (targetItem == null)
				return;

			targetItem.IsExpanded = true;
			AppSettings.UiContext.Post((a) => targetItem.IsSelected = true, null);
			// Forces the expanded group to generate its child containers, so the first
			// selectRecord attempt can find them.
			genreBox.UpdateLayout();

			EventHandler gotoRecord = null;

			bool selectRecord()
			{
				// A SelectedIndex of -1 means only the group is restored.
				if (currentTab.SelectedIndex == -1)
				{
					AppSettings.UiContext.Post((a) => genreRestoring = false, null);
					return true;
				}
				try
				{
					var subTarget = targetItem.ItemContainerGenerator.ContainerFromIndex(currentTab.SelectedIndex) as TreeViewItem;
					if (subTarget != null)
					{
						targetItem.ItemContainerGenerator.StatusChanged -= gotoRecord;
						subTarget.BringIntoView();

						// Selection, focus and the LibCollection message are posted so they run
						// after BringIntoView. genreRestoring is cleared last so this restore does
						// not overwrite the saved settings.
						AppSettings.UiContext.Post((a) =>
						{
							subTarget.IsSelected = true;
							subTarget.Focus();
							MessageRouter.SendMessage(actType.selected, dataType.LibCollection, null, null, null);
							genreRestoring = false;
						}, null);
						return true;
					}
				}
				catch (Exception)
				{
				}
				return false;
			}

			gotoRecord = (s, e1) => selectRecord();

			// First try at once; if the child container does not exist yet, retry on each status
			// change of the group's generator until found. The handler then removes itself.
			if (!selectRecord())
				targetItem.ItemContainerGenerator.StatusChanged += gotoRecord;
		}

		/// <summary>
		/// Saved on each resize and read back in Init_Start.
		/// </summary>
		private void PreviewGrid_SizeChanged(object sender, SizeChangedEventArgs e) 
			=> AppSettings.SetValue("viewer_MaxHeight", previewRow.ActualHeight);

		private void SearchAuthorClear_Click(object sender, RoutedEventArgs e) 
			=> searchAuthorBox.Clear();

		private void SearchSeriaClear_Click(object sender, RoutedEventArgs e) 
			=> searchSeriaBox.Clear();

		private void SearchBookClear_Click(object sender, RoutedEventArgs e) 
			=> searchBookBox.Clear();

		///<summary> search in lib list </summary>
		private void SearchBookBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (currentTab == null || currentTab.collection == null) return;
			// Searching only applies on the list tab. The router returns a LibCollection whose
			// itemsList becomes the find list's source.
			if (sourceTab.SelectedItem == listTab)
			{
				var result = MessageRouter.SendMessage(actType.load, dataType.LibCollection, dataType.search, searchBookBox.Text, null);
				findListBox.ItemsSource = (result as LibCollection).itemsList;
				return;
			}
		}

		private void FocusFindList(object a)
		{
			// The container is looked up now, but focus is posted so it is applied after the
			// current input handling.
			var container = findListBox.ItemContainerGenerator.ContainerFromItem(findListBox.SelectedItem) as IInputElement;
			AppSettings.UiContext.Post((aa) =>
			{
				findListBox.Focus();
				Keyboard.Focus(container);
			}, null);
		}

		///<summary> load book from double click </summary>
		private void FindListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double clicks outside a list item, such as on the scrollbar, are ignored. Otherwise
			// the first record of the item is opened when it has any.
			if (GridHelpers.DataGridHelper.FindVisualParent<ListBoxItem>(e.OriginalSource as DependencyObject) == null)
				return;

			var collection = (findListBox.SelectedItem as LibItem);
			if (collection != null && collection?.Records.recordList.Count > 0)
				MessageRouter.SendMessage(actType.open, dataType.Book, collection.Records.recordList[0], null, null);
		}

		/// <summary>  modeChange  </summary>
		private void ChangeToReaderMode(object sender, EventArgs e)
		{
			if (Authors == null) return;
			var first = Authors.GetFirstBook();
			MessageRouter.SendMessage(actType.Modes, dataType.ReaderMode, first, null, null);
		}

		///<summary> Modechange Control key </summary>
		///<remarks> Return - change Mode to Reader</remarks>
		private void FindListBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Return in the find list switches to reader mode on the first book of the current
			// authors.
			if (e.Key == Key.Return)
				ChangeToReaderMode(null, null);
		}

		private void ListBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
		}

		///<summary> Source Content visibility </summary>  
		void IsVisiblingChanged(object sender, RoutedEventArgs e)
		{
			var lit = sender as LibTabItem;

			// Ignored before the tab is loaded. Showing a tab selects it, and hiding one falls
			// back to the list tab; both are posted to run after the current event.
			if (lit.IsLoaded)
			{
				if (lit.IsVisibling)
					AppSettings.UiContext.Post((a) => sourceTab.SelectedItem = sender, null);
				else
					AppSettings.UiContext.Post((a) => sourceTab.SelectedItem = listTab, null);
			}
		}

		private void TabsGrid_MouseDown(object sender, MouseButtonEventArgs e) 
			=> e.Handled = true;

		/// <summary>  textChanged in top authors TextBox </summary>
		private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			var tb = sender as TextBox;
			var text = sender is TextBox ? tb.Text : null;

			if (string.IsNullOrWhiteSpace(text)) return;

			// The index comes from the current tab's collection and is applied to the list box
			// matching the sender.
			int index = currentTab.collection.searchIndex(text);

			if (index >= 0)
			{
				ListBox lb = null;
				if (sender == searchSeriaBox) lb = seriesBox;
				if (sender == searchAuthorBox) lb = authorsBox;
				lb?.SetValue(Selector.SelectedIndexProperty, index);

				System.Windows.Controls.ScrollViewer scrollViewer = GridHelpers.DataGridHelper.FindVisualChild<ScrollViewer>(lb);
				if (scrollViewer != null)
					scrollViewer.ScrollToVerticalOffset(index - 2);
			}
		}

		/// <summary> Get ToolTip Content </summary>
		private void ListBoxItem_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			ListBoxItem item;
			if (sender is ListBoxItem)
				item = sender as ListBoxItem;
			else
				item = Base.sys.FindVisualParent<ListBoxItem>(sender as DependencyObject);

			// The tooltip is suppressed unless the item's desired width reaches the viewport
			// width, that is, its caption does not fit. It then shows the book count and caption,
			// offset to the viewport's right edge.
			e.Handled = true;

			if (item == null) return;

			var scrollViewer = Base.sys.FindVisualParent<ScrollViewer>(item);
			if (scrollViewer == null) return;

			var size = item.DesiredSize;
			if (size.Width >= scrollViewer.ActualWidth)
			{
				var lib = item.GetValue(FrameworkContentElement.DataContextProperty) as LibItem;
				if (lib != null)
				{
					item.ToolTip = lib.Books.ToString() + " " + lib.Caption;
					ToolTipService.SetHorizontalOffset(item, - item.Margin.Left + scrollViewer.ActualWidth);
					e.Handled = false;
				}
			}
		}

		/// <summary> TreeViewItem Focus </summary>
		private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
			if (itemFocus) return;

			// Handling the request stops the default scroll. The replacement rectangle starts 1000
			// units left of the item and keeps its full width and height.
			e.Handled = true;

			itemFocus = true;

			var targetItem = sender as TreeViewItem;
			if (targetItem != null)
			{
				var t = new Rect(-1000, 0, targetItem.ActualWidth + 1000, targetItem.ActualHeight);
				targetItem.BringIntoView(t);
			}

			itemFocus = false;
		}

		///<summary> Check all books of the item by Return or Space </summary>
		private void TreeViewItem_PreviewKeyUp(object sender, KeyEventArgs e) 
			=> makeChecked((sender as FrameworkElement)?.DataContext, e.Key);

		private void ListBox_PreviewKeyUp(object sender, KeyEventArgs e) 
			=> makeChecked((sender as ListBox)?.SelectedItem, e.Key);

		/// <summary>
		/// Return or Space on a LibItem checks every author node. The BeginUpdate and EndUpdate
		/// messages bracket the bulk change.
		/// </summary>
		void makeChecked(object o, Key key)
		{
			var item = o as LibItem;
			if (item != null)
			{
				if (key == Key.Return || key == Key.Space)
				{
					MessageRouter.SendMessage(actType.Checked, dataType.BeginUpdate, null, null, null);
					item.Authors.GetAuthorNodes().ForEach(a => a.IsChecked = true);
					MessageRouter.SendMessage(actType.Checked, dataType.EndUpdate, null, null, null);
				}
			}
		}
		#endregion   

		private void SetSearchBackground(Brush a)
		{
			// A null brush restores each control's own background; otherwise all of them get the
			// same brush.
			if (a == null)
			{
				foreach (var item in SearchControls)
				{
					item.ClearValue(Control.BackgroundProperty);
				}
			}
			else
			{
				foreach (var item in SearchControls)
				{
					item.Background = a;
				}
			}
		}
	}
}
