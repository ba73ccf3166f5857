/*
 * Keeps the list of filters stored as section elements of an XML config file and drives filter
 * selection through message-bus messages. initMarkers loads the file into Doc and Root and fills
 * Items, which Setting and Remove later change in both the XML and the list. MsgListener maps
 * init, selection, command-state and command messages onto these methods. Adding or editing goes
 * through a dialog opened by message, and the change is applied only when its TryCompleted
 * callback accepts it.
 */
using Microsoft.Win32;
using LightLib;
using MessageBus;
using SettingsStore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using static LightLib.myExtends;

namespace FilterMarkers
{
	class FilterMarker : BaseMarker
	{
		#region public function
		/// <summary>
		/// configName is also the settings key under which the selected filter's ID is stored.
		/// </summary>
		public FilterMarker() : base()
		{
			Caption = StringDecoder.StringTable.Get(IDS.IDS_FILTER);
			configName = StringDecoder.StringTable.Get(IDS.IDS_FILTER);
			myType = dataType.filterData;
		}

		/// <summary>
		/// The leading separator is added only when this group is not first in the toolbar; on
		/// failure the commands built so far are still returned.
		/// </summary>
		protected override List<object> getCommandList(int index)
		{
			List<object> toolData = new List<object>();
			if (index > 0) toolData.Add(new Separator());
			try
			{
				toolData.Add(findCommand(dataType.AddFilter));
				toolData.Add(findCommand(dataType.PropFilter));
				toolData.Add(findCommand(dataType.RemoveFilter));
				toolData.Add(new Separator());
				toolData.Add(findCommand(dataType.CancelFilter));
			}
			catch { } // окно ToolsBarG (или текущего фрейма) закрыли во время формирования кнопок, так бывает, ничего страшного
			return toolData;
		}

		/// <summary>
		/// обработчик сообщения от модуля разметки (или любого другого, кто послал такое)
		/// </summary>
		public override void MsgListener(Message e)
		{
			// The base handler runs before the filter-specific cases.
			base.MsgListener(e);
			object param = e.param;
			actType act = e.action;
			switch (act)
			{
				case actType.init: // запрос на инициализацию разметки
					if (e.data == dataType.filterData)
					{
						e.result = initConfig(true);
					}
					break;

				case actType.selectedMarker: // выбор данного маркера в качестве текущего (с инициализацией данных)
					IsSelectionMode = true;
					switch (e.data)
					{
						case dataType.filterData:
							// A null param means edit mode and any other value means view mode.
							Status = param == null ? MarkerStatus.edit : MarkerStatus.view; // или редактирование (если старое состояние равно 0), или просмотр
							// A FilterData in param is adopted only when nothing is selected yet;
							// an existing selection is reloaded instead and param is ignored apart
							// from Status.
							if (Selected == null)
							{
								if (param is FilterData)
								{
									Selected = param as FilterData;
									MessageRouter.SendMessage(actType.load, dataType.filterData, Selected, null, null);
									AppSettings.SetValue(configName, Selected.ID);
								}
							}
							else
							{
								MessageRouter.SendMessage(actType.load, dataType.filterData, Selected, null, null); // источник собственных данных или загрузка данных в интерфейс
								AppSettings.SetValue(configName, Selected.ID);
							}
							break;
					}
					IsSelectionMode = false;
					break;

				case actType.CanExecute:
					switch (e.data)
					{
						case dataType.RemoveFilter:
						case dataType.CancelFilter:
						case dataType.PropFilter:
							// Remove, Cancel and Properties stay disabled until a filter is
							// selected.
							e.result = Selected != null;
							break;
					}
					break;

				case actType.Execute:
					switch (e.data)
					{ // команды пользователя
						case dataType.AddFilter:
						// Setting tells add from edit by the dataType passed in.
						case dataType.PropFilter: Setting(e.data); break;
						case dataType.RemoveFilter: Remove(); break;
						case dataType.CancelFilter:
							// unload is sent only if a filter was selected; the stored ID is then
							// cleared.
							if (Selected != null) MessageRouter.SendMessage(actType.unload, dataType.filterData, null, null, null);
							Selected = null;
							Status = MarkerStatus.none;
							AppSettings.SetValue(configName, null);
							break;
						case dataType.ItemFilter:
							BaseData choice = e.Owner as BaseData;
							// Choosing the already selected item calls SelectionChanged directly
							// instead of reassigning Selected.
							if (Selected == choice) SelectionChanged(null, null);
							else Selected = choice;
							break;
					}
					break;

				case actType.Request:
					if (e.data == dataType.filterData)
					{
						e.result = getConfigData();
						e.Handled = true;
					}
					break;
			}
		}
		#endregion

		#region protected functions
		/// <summary>The menu command of that name among the resources (as the other markers take theirs).</summary>
		LinkCommand findCommand(dataType data) => FindResource(data.ToString()) as LinkCommand;

		/// <summary>
		/// If the plain load throws XmlException, the file is read again through a StreamReader
		/// that detects encoding from a byte-order mark. Any other failure writes an empty document
		/// with just a root element to the path and loads that.
		/// </summary>
		protected override bool initMarkers()
		{
			Doc = new XmlDocument();
			try
			{
				Doc.Load(AppSettings.GetFiltersConfigPath());
			}
			catch (XmlException)
			{
				try
				{
					using (StreamReader inp = new StreamReader(AppSettings.GetFiltersConfigPath(), true))
					{
						Doc.Load(inp);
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
				Doc = new XmlDocument();
				XmlDocument emptyDoc = new XmlDocument();
				XmlElement rootDummy = emptyDoc.CreateElement(Languages.GetString("FilterData"));
				emptyDoc.AppendChild(rootDummy);
				emptyDoc.Save(AppSettings.GetFiltersConfigPath());
				Doc.Load(AppSettings.GetFiltersConfigPath());
			}

			Root = Doc.DocumentElement;
			// Each section child becomes a FilterData bound to the same Doc and file path.
			IEnumerator _child = Root.SelectNodes("child::section").GetEnumerator();
			while (_child.MoveNext())
			{
				XmlElement _node = (XmlElement)_child.Current;
				FilterData section = new FilterData(Doc, _node, AppSettings.GetFiltersConfigPath());
				Items.Add(section);
			}
			if (Items.Count == 0) ItemsUpdate(null, null); // в любом файле должна быть обязательная секция
			return true;
		}

		// устанавливает параметры добавляемого фильтра
		protected override void Setting(dataType data)
		{
			// Edits go to this scratch object, which for PropFilter starts as a copy of Selected,
			// so the dialog never touches the live item.
			FilterData dataFilter = new FilterData();
			dataFilter.Mode = data;
			if (data == dataType.PropFilter)
			{
				dataFilter.CopyFrom(Selected);
			}
			// Returning false rejects the dialog result when another item has the same caption
			// ignoring case, e.g. "Red" against "red"; when editing, the selected item's own
			// caption is skipped so it can be kept.
			dataFilter.TryCompleted = () =>
			{
				foreach (BaseData item in Items)
				{
					if (item.Caption.Equals(dataFilter.Caption, StringComparison.CurrentCultureIgnoreCase))
					{
						if (data == dataType.PropFilter && item == Selected) continue;
						MessageBox.Show($"{dataFilter.Caption} уже есть в списке", Languages.GetString("Attention"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, MessageBoxResult.OK);
						return false;
					}
				}
				if (data == dataType.AddFilter)
				{
					// The new item's section is attached under Root before the dialog values are
					// copied in.
					FilterData newItem = new FilterData(Doc, null, AppSettings.GetFiltersConfigPath());
					Root.AppendChild(newItem.section);
					newItem.CopyFrom(dataFilter);
					Items.Add(newItem);
					lbox.SelectedItem = newItem;
				}
				if (data == dataType.PropFilter)
				{
					Selected.CopyFrom(dataFilter);
					ItemsUpdate(null, null);
				}
				return true;
			};
			
			MessageRouter.SendMessage(actType.settingOpen, dataType.filterData, dataFilter, null, null);
		}

		protected override void Remove()
		{
			MessageBoxResult answer = MessageBox.Show($"Вы хотите удалить \"{Selected.Caption}\"?", Languages.GetString("Attention"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
			if (answer == MessageBoxResult.Yes) // ответ - "Да"
			{
				// Selected is kept here because the CancelFilter handling clears it.
				BaseData removed = Selected;
				MessageRouter.SendMessage(actType.Execute, dataType.CancelFilter, null, null, null);
				removed.RemoveSelf();
				Items.Remove(removed);
			}
		}
		#endregion
	}
}
