/*
 * A settings list of catalog folders, each added as an item that counts its files on creation. The
 * user picks a folder in a folder dialog, and items are removed only after a yes/no confirmation.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using SettingsStore;

namespace LightLib {
	public class SettingContainerCatalog : SettingContainerBase {
		protected override void _Loaded(object sender, RoutedEventArgs e) {
			base._Loaded(sender, e);
			Label.Text = "Catalogs";
			hiddenLabel.Text = "Catalog folders";
			openBut.Content = "Add...";
		}

		public override void init(IEnumerable<string> captions) {
			base.init(captions);
			if (captions == null)
				return;
			foreach (var caption in captions) {
				var item = new SettingItemCatalog(caption);
				Items.Add(item);
			}
		}

		/// <summary>
		/// The dialog opens at the selected item's folder, or at the last folder chosen when none
		/// is selected.
		/// </summary>
		protected override void open() {
			var item = datagrid.CurrentItem as SettingItemBase;
			var dialog = new CommonOpenFileDialog {
				IsFolderPicker = true,
				AddToMostRecentlyUsedList = true,
				Multiselect = false
			};
			dialog.Title = Languages.GetString(_Caption.OpenCatalog);
			try {
				if (item == null)
					dialog.DefaultDirectory = AppSettings.GetValue(Caption._SelectFolder);
				else
					dialog.DefaultDirectory = item.Caption;
			}
			catch { }
			if (dialog.ShowDialog() != CommonFileDialogResult.Ok)
				return;
			// Only a confirmed choice is saved as the next start folder, even when the new item
			// proves unusable.
			AppSettings.SetValue(Caption._SelectFolder, dialog.FileName);

			var newItem = new SettingItemCatalog(dialog.FileName);
			// An item not marked OK is disposed so that its scan stops, and it is not added.
			if (newItem.IsOk) {
				addItem(newItem);
			}
			else {
				newItem.dispose();
				newItem = null;
			}
		}

		protected override void delete(SettingItemBase item) {
			if (item == null)
				return;
			// The prompt is the translated delete text with the item's path appended.
			var t = Languages.GetString(_Caption.Delete) + item.Caption;
			if (MessageBox.Show(t, Languages.GetString(_Caption.Delete), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				return;
			removeItem(item);
		}
	}
}
