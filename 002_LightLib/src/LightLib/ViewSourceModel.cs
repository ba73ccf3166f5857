/*
 * Handles the author and series popup buttons, reloads tabs when Data or the selected tab changes,
 * and turns list or tree selections into Authors. LoadTab does most of the work. It asks the
 * router for the tab's collection, stores it on currentTab and restores the saved selection,
 * through GenreBox_StatusChanged for the genre tree. It also re-applies any search text.
 * List_SelectionChanged loads the chosen LibItem and publishes its Authors, which updates the book
 * count.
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
using System.Windows.Threading;
using AppSettings = SettingsStore.AppSettings;
using MessageRouter = MessageBus.MessageRouter;

namespace LightLib
{
	///<summary> Interactions </summary>
	public partial class ViewSourceModel : UserControl, INotifyPropertyChanged, ILinker
	{
		///<summary> Button Author </summary>
		private void AuthorButton_Click(object sender, RoutedEventArgs e)
		{
			// Opens only when the button is now checked, an item has been selected and this is not
			// the click that just closed the menu. Each author becomes a gotoAuthor LinkCommand,
			// carrying the book's record as Owner for books.
			if (authorButton.IsChecked == true && authorMenu.Tag != null && hitAuthor == false)
			{
				var item = authorMenu.Tag as BaseItem;

				authorMenu.ItemsSource = item.AuthorsList?.Select((author, index) => new LinkCommand()
				{
					data = dataType.gotoAuthor,
					Header = author,
					Owner = item is BookItem ? (item as BookItem).bookRecord : null,
					InternalParameter = author,
				}).ToList();

				if (currentTab == authorTab && item is BookItem)
				{
					var book = item as BookItem;
					if (book.IsSingleAuthor)
					{
						// On the author tab a single-author book bolds its owner author. The index
						// comes from the record's author list and is applied to the menu items in
						// the same order.
						var index = Array.IndexOf(book.bookRecord.AuthorsList, book.ownerAuthor[ 0 ]);
						((authorMenu.Items[ index ] as LinkCommand)).IsBold = true;
					}
				}

				authorMenu.IsOpen = true;

				// Computed after opening, when ActualWidth is known. For example, width 200 and
				// left margin 5 give an offset of -190.
				authorMenu.HorizontalOffset = - authorMenu.ActualWidth + authorMenu.Margin.Left * 2;
				hitAuthor = true;
			}
			else
			{
				authorMenu.ItemsSource = null;

				authorMenu.IsOpen = false;
				hitAuthor = false;
				authorButton.IsChecked = false;
			}
		}

		private void AuthorButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// A press that is not on the button clears the flag, so the next click opens the menu.
			if (authorButton.IsMouseOver != true)
				hitAuthor = false;
		}

		/// <summary> Button Serie </summary>
		private void SeriaButton_Click(object sender, RoutedEventArgs e)
		{
			var item = seriaMenu.Tag as BaseItem;
			// The series names come from the book's record or from the series group's collection.
			// With no names, nothing opens.
			if (seriaButton.IsChecked == true && item?.seriaCollection != null && hitSeria == false)
			{
				List<string> seria = null;
				if (item is BookItem) seria = (item as BookItem).bookRecord.Seria?.ToList();
				if (item is SeriesTree.SeriesGroupItem) seria = (item as SeriesTree.SeriesGroupItem).seriaCollection?.ToList();

				if(seria == null || seria.Count() == 0)
					return;

				var temp = new List<object>();
				foreach (var serie in seria)
				{
					var linkSeria = new LinkCommand()
					{
						data = dataType.gotoSeria,
						Header = serie,
						InternalParameter = serie
					};
					if(item is BookItem)
						linkSeria.Owner = (item as BookItem).bookRecord;
					temp.Add(linkSeria);
				}

				seriaMenu.ItemsSource = temp;

				seriaMenu.IsOpen = true;

				seriaMenu.HorizontalOffset = -seriaMenu.ActualWidth + seriaMenu.Margin.Left * 2;
				hitSeria = true;
			}
			else
			{
				seriaMenu.ItemsSource = null;

				seriaMenu.IsOpen = false;
				seriaButton.IsChecked = false;
				hitSeria = false;
			}
		}

		private void SeriaButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (seriaButton.IsMouseOver != true)
				hitSeria = false;
		}


		/// <summary> Init </summary>
		private void InitData()
		{
			// Null Data clears the current collection and the authors. Otherwise the selected tab
			// is unloaded and loaded again in a posted call, under a wait cursor.
			if (Data == null)
			{
				currentTab?.collection?.Clear();
				if (currentTab != null)
					currentTab.collection = null;
				Authors?.Clear();
				Authors = null;
				return;
			}
			this.Cursor = Cursors.Wait;
			AppSettings.UiContext.Post((a) =>
			{
				LoadTab(actType.unload, sourceTab.SelectedItem);
				LoadTab(actType.load, sourceTab.SelectedItem);

				ClearValue(CursorProperty);
			}, null);
		}

		///<summary> Authors and catalogs interaction </summary>
		private void SourceTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged bubbles up from inner selectors such as the list boxes. Only the
			// TabControl's own events reload tabs.
			if (!(e.OriginalSource is TabControl))
				return;

			// Cleared again by LoadTab or GenreBox_StatusChanged once the saved selection has been
			// restored.
			genreRestoring = true;
			AppSettings.SetValue("sourceTab_SelectedIndex", sourceTab.SelectedIndex);

			if (e.RemovedItems.Count > 0)
				LoadTab(actType.unload, e.RemovedItems[ 0 ] as LibTabItem);
			if (e.AddedItems.Count > 0)
				LoadTab(actType.load, e.AddedItems[ 0 ] as LibTabItem);
		}

		void LoadTab(actType a, object b)
		{
			if (Data == null) 
				return;

			// Authors is reset on every call. The router answers both load and unload with a
			// collection or null, and null shows the empty grid.
			Authors = null;
			currentTab = b as LibTabItem;
			if (currentTab == null) return;

			if (a == actType.load)
			{
				Cursor = Cursors.Wait;
				emptyGrid.Visibility = Visibility.Collapsed;
			}

			var lib = MessageRouter.SendMessage(a, dataType.LibCollection, currentTab.myType, null, null);
			ClearValue(CursorProperty);
			if (lib == null)
			{
				emptyGrid.Visibility = Visibility.Visible;
				return;
			}
			emptyGrid.Visibility = Visibility.Collapsed;
			currentTab.collection = lib as LibCollection;
			// The saved indices are used as [group, item].
			var index = AppSettings.FindItemIndices(currentTab.collection);

			if (a == actType.load)
			{
				// Once AppSettings reports it is initialized, only the collection is stored and no
				// selection is restored.
				if (AppSettings.GetIsInitialized()) return;
				currentTab.collection.setMaxWidth(new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize);
				if (currentTab.myType == dataType.genre)
				{
					currentTab.GroupIndex = index[ 0 ];
					currentTab.SelectedIndex = index[ 1 ];
					// Restores now if the genre tree already has its containers; otherwise it
					// waits for its generator.
					if (genreBox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
						GenreBox_StatusChanged(null, null);
					else
						genreBox.ItemContainerGenerator.StatusChanged += GenreBox_StatusChanged;
				}
				else
				{
					currentTab.SelectedIndex = index[ 1 ];
					genreSelected();
					MessageRouter.SendMessage(actType.selected, dataType.LibCollection, null, null, null);
					genreRestoring = false;
				}

				string txt = null;
				TextBox tb = null;

				switch (currentTab.myType)
				{
					case dataType.list:
						tb = searchBookBox;
						break;
					case dataType.seria:
						tb = searchSeriaBox;
						break;
					case dataType.author:
						tb = searchAuthorBox;
						break;
				}

				// Setting the same text does not raise TextChanged, so the box is emptied and the
				// text restored later. For example, "ab" becomes "" and then "ab", which reruns
				// the search against the new collection.
				if (tb != null && !string.IsNullOrWhiteSpace(tb.Text))
				{
					txt = tb.Text;
					tb.Text = "";

					Dispatcher.BeginInvoke(new Action(() =>
					{
						tb.Text = txt;
					}), null);
				}
			}
		}

		///<summary> Load List </summary>
		private void genreSelected()
		{
			// Only a list tab with a non-empty item list is handled. Its first item is loaded and
			// becomes Authors, tagged with the collection's configName.
			if (currentTab.collection?.itemsList == null) return;
			if (currentTab.myType != dataType.list) return;
			if (currentTab.collection?.itemsList?.Count == 0) return;

			var list = currentTab.collection.itemsList[ 0 ];
			MessageRouter.SendMessage(actType.load, dataType.LibItem, list, null, null);

			list.Authors.configName = currentTab.collection.configName;
			Authors = list.Authors;
		}

		///<summary> Authors and catalogs interaction </summary>
		private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Both values are cleared first. The removed item is unloaded and the added one loaded
			// before its Authors is published.
			Authors = null;
			checkedList = null;

			if (e.RemovedItems.Count > 0)
			{
				var ri = e.RemovedItems[ 0 ] as LibItem;
				MessageRouter.SendMessage(actType.unload, dataType.LibItem, ri, null, null);
			}

			if (e.AddedItems.Count > 0)
			{
				var item = e.AddedItems[ 0 ] as LibItem;
				if (item != null)
				{
					this.Cursor = Cursors.Wait;
					MessageRouter.SendMessage(actType.load, dataType.LibItem, item, null, null);
					item.Authors.configName = currentTab.collection.configName;
					Authors = item.Authors;
					if (sender is ListBox)
					{
						var fe = sender as ListBox;
						// A list box that is not loaded yet scrolls to the selection in
						// ListBox_Loaded.
						if (!fe.IsLoaded)
							fe.Loaded += ListBox_Loaded;
						else
							fe.ScrollIntoView(item);
					}
					AppSettings.SaveItemState(item, true);

					// A selection in the find list also selects the first book and moves keyboard
					// focus to the item.
					if (sender == findListBox)
					{
						var book = Authors.GetFirstBook();
						MessageRouter.SendMessage(actType.selected, dataType.LibCollection, book, null, null);
						Keyboard.Focus(findListBox.ItemContainerGenerator.ContainerFromItem(item) as IInputElement);
					}
					ClearValue(CursorProperty);
				}
			}
		}

		/// <summary> Set Focus on ListBox and Scroll on SelectedItem </summary>
		private void FindListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems == null || e.AddedItems.Count == 0) return;

			// Uses the first record of the added item to find the matching entry in the current
			// Authors, then selects it and posts FocusFindList.
			Record record = (e.AddedItems[ 0 ] as LibItem).Records.recordList[ 0 ];
			BaseItem item = Authors.FindByRecord(record);

			MessageRouter.SendMessage(actType.selected, dataType.LibCollection, item, null, null);
			AppSettings.UiContext.Post(FocusFindList, null);
		}

		///<summary> Selected Book </summary>
		private void BookSelected(BookItem a)
		{

		}
	}
}
