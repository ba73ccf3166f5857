/*
 * Shows a book preview for the record chosen elsewhere, and is driven by messages from
 * MessageRouter. MsgListener stores the selected book item and record, then calls ReRead. ReRead
 * clears the old preview and, if the IsShowPreview setting is on, builds a PreviewBase from the
 * file record's stream or description. It then either shows one notice panel (no data, not FB2, or
 * load error) or hands the preview to the viewer and posts its pictures for loading. Background
 * and mode messages restyle the viewer or show and hide it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.Shell;
using MessageBus;
using SettingsStore;


namespace LightLib
	{
	/// <summary>
	/// Логика взаимодействия для Preview.xaml
	/// </summary>
	public partial class Preview : UserControl, ILinker
		{
		Record record;
		Base.PreviewBase previewBase;
		BookItem bookItem;

		public Preview()
			{
			MessageRouter.Register(this);
			InitializeComponent();
			emptyBox.Visibility = Visibility.Collapsed;
			// An element can have only one parent, so emptyBox must leave the grid before the
			// viewer can host it as its empty view.
			oneGrid.Children.Remove(emptyBox);
			preview.EmptyView = emptyBox;
			this.Loaded += Preview_Loaded;
			}

		public void MsgListener(Message msg)
			{
			switch(msg.action)
				{
				case actType.FileShow:
					if(msg.data == dataType.Image)
						PreviewFile(msg.param);
					break;
				case actType.Execute:
					if(msg.data == dataType.IsShowPreview)
						ReRead();
					break;
				case actType.selected:
					if(msg.data == dataType.Book)
						{
						// Both fields are set before ReRead, which reads them; if param1 is not a
						// Record, ReRead stops right after clearing.
						bookItem = msg.param as BookItem;
						record = msg.param1 as Record;
						ReRead();
						}
					break;
				case actType.properties:
					if(msg.data == dataType.PropBackground)
						{
						var brush = msg.param as Brush;
						// A null brush clears the local value, so both controls fall back to their
						// styled or inherited background.
						if(brush == null)
							{
							emptyBox.ClearValue(Control.BackgroundProperty);
							preview.ClearValue(Control.BackgroundProperty);
							}
						else
							{
							emptyBox.Background = brush;
							preview.Background = brush;
							}
						}
					break;
				case actType.Modes:
					// Any other data value hides the viewer; Hidden keeps its layout space, unlike
					// Collapsed.
					if(msg.data == dataType.LibraryMode)
						preview.Visibility = Visibility.Visible;
					else
						preview.Visibility = Visibility.Hidden;
					break;
				}
			}

		void PreviewFile(object parame)
			{
			(parame as Base.ImageInfo).bit.Freeze();
			}

		public string PreviewExt
			{
			get { return (string)GetValue(PreviewExtProperty); }
			set { SetValue(PreviewExtProperty, value); }
			}

		public static readonly DependencyProperty PreviewExtProperty =
			DependencyProperty.Register("PreviewExt", typeof(string), typeof(Preview), new PropertyMetadata(null));

		void Preview_Loaded(object sender, RoutedEventArgs e)
			{
			preview.Preview = new Base.PreviewBase { Message = "" };
			// Adds two points to the current size each time Loaded fires.
			emptyBox.FontSize += 2;
			}

		void ReRead()
			{
			// A missing setting counts as false.
			bool showPreview = AppSettings.ReadBool("IsShowPreview", null).GetValueOrDefault(false);
			this.DataContext = null;
			MessageRouter.SendMessage(actType.load, dataType.ImageList, null, null, null);
			emptyBox.Visibility = Visibility.Collapsed;
			if(preview != null && preview.Preview != null)
				{
				preview.Preview.Clear();
				}
			if(preview.Preview != null)
				preview.Preview = null;
			PreviewExt = null;
			// Clearing comes before this check, so a null record leaves an empty viewer.
			if(record == null)
				return;
			previewBase = null;
			// With previews off, the viewer stays cleared and the notice stays collapsed.
			if(!showPreview)
				return;
			var fileRec = record.getFileRec(false);
			string error = fileRec.XML;
			var stream = fileRec.BookStream;
			// A record without a book stream is marked as not FB2, and the item's flag is
			// refreshed from the file record before the notice is chosen. Its description is
			// previewed; a book file without one gets no preview but the not-FB2 notice.
			if(stream == null)
				{
				fileRec.SetOption(Base.RecOpt.notFB2);
				bookItem.HasFbd = fileRec.HasFbd;
				error = fileRec.XML;
				if(error != null || !fileRec.exists)
					previewBase = new Base.PreviewBase(ref fileRec.previewMessage, fileRec.XMLError);
				}
			else
				{
				previewBase = new Base.PreviewBase(ref error, stream);
				}
			// A null XML without a book file means the record has no data, so the notice shows
			// the entry and file names and hides the other two panels.
			if(fileRec.XML == null && !fileRec.exists)
				{
				emptyBox.Visibility = Visibility.Visible;
				emptyCatalogText.Text = record.entryName;
				emptyIDText.Text = record.fileName;
				nullData.Visibility = Visibility.Visible;
				loadError.Visibility = notFb2.Visibility = Visibility.Collapsed;
				}
			else
				{
				// This is reached with no stream, a non-null XML and an existing file; the notice
				// shows the file's extension in capitals, e.g. "pdf" shows as "PDF".
				if(previewBase == null)
					{
					emptyBox.Visibility = Visibility.Visible;
					nullData.Visibility = loadError.Visibility = Visibility.Collapsed;
					notFb2.Visibility = Visibility.Visible;
					notFb2Text.Text = fileRec.Extension.ToUpper();
					return;
					}
				else
				if(previewBase.Status == Base.LOADSTATUS.ERROR)
					{
					emptyBox.Visibility = Visibility.Visible;
					loadError.Visibility = Visibility.Visible;
					nullData.Visibility = notFb2.Visibility = Visibility.Collapsed;
					errorMessageBox.Text = previewBase.ErrorMessage;
					return;
					}
				}
			// Only the no-data notice path can reach this with a null previewBase.
			if(previewBase == null)
				return;

			//загрузка страниц
			MessageRouter.PostMessage(actType.load, dataType.ImageList, previewBase.Pictures);
			preview.Preview = previewBase;
			}

		void OpenExternalSource(object sender, RoutedEventArgs e)
			{
			// No data is attached, so the receiver must work out the target from its own state.
			MessageRouter.SendMessage(actType.Execute, dataType.OpenExternal, null, null, null);
			}
		}
	}
