using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Base;
using MessageBus;
using SettingsStore;

namespace LightLib
{
	/// <summary>
	/// Логика взаимодействия для FotoMode.xaml
	/// </summary>
	public partial class FotoMode : UserControl, ILinker
	{
		private List<ImageInfo> receivedImages { get; set; }

		private double maxHeight { get; set; }

		private double extraHeight { get; set; }

		private LinkCommand quickLink = Stat.MainLinker.GetCommand("FotoMode") as LinkCommand;

		public FotoMode()
		{
			MessageRouter.Register(this);
			InitializeComponent();
			IsVisibleChanged += OnIsVisibleChanged;
			splash.Height += 4;
		}

		private void ComputeWindowSize()
		{
			if (ImagesList == null || ImagesList.Count == 0)
				return;

			try
			{
				// Images not yet decoded count as zero height; if every one is null, maxHeight
				// stays 0 and only extraHeight sizes the items.
				maxHeight = ImagesList.Max(img => img.Image?.PixelHeight ?? 0);
			}
			catch { }

			// Fixed extra height added to every item on top of the scaled image height, growing
			// with the font size.
			extraHeight = 16 + 2 * FontSize + 8;
			
			// Recomputes CurrentHeight at once so item heights follow the new list without waiting
			// for the slider to move.
			Slider_ValueChanged(null, null);
		}

		// действия, приходящие от шины сообщений
		public void MsgListener(Message msg)
		{
			switch (msg.action)
			{
				// требование открыть книгу в режиме просмотра картинок
				case actType.load:
					if (msg.data == dataType.ImageList)
					{
						receivedImages = msg.param as List<ImageInfo>;
						// A null or wrong-typed list clears the view at once; a valid list is only
						// bound when the mode is next shown.
						if (receivedImages==null)
							ImagesList = null;
					}
					break;

				// была выбрана книга - старая стала невыбранной
				case actType.selected:
					if (msg.data == dataType.Book)
					{
						BookItem bi = msg.param as BookItem;
						selectedBook = bi;
					}
					break;

				// принимаем решение "подходит ли нам такая выбранная книга для просмотра картинок
				case actType.CanExecute:
					// Offers the mode only when a book is selected and it has at least one
					// picture.
					if (msg.data == dataType.FotoMode && selectedBook != null && receivedImages != null && receivedImages.Count>0)
						msg.result = true;
					break;

				// построение самого отображения на экране
				case actType.Modes:
					if (msg.data == dataType.FotoMode)
					{
						if (Visibility != Visibility.Visible)
						{
							// показываем режим просмотра содержимого текущей книги
							Visibility = Visibility.Visible;
							splash.Visibility = Visibility.Visible;

							// With no list received yet, the splash stays visible and the empty
							// view is shown.
							if (receivedImages == null)
								break;

							// Runs the settings callback repeatedly until every image reports
							// loaded; if one never loads, this loop never ends.
							do
							{
								AppSettings.GetChangedCallback().Invoke();
							}
							while (receivedImages.Any(n => !n.IsLoaded));
							
							splash.Visibility = Visibility.Collapsed;

							// кнопка - показ страницы FB2
							showButton.IsEnabled = selectedBook.IsFB2;

							// для начала, если присланный список не совпадает с существующим, надо его загрузить.
							if (ImagesList != receivedImages)
							{
								ImagesList = receivedImages;
								lbox.Items.Refresh();
								AppSettings.GetChangedCallback().Invoke();

								// Selects the first picture so arrow keys and the show-on-page
								// button have a target right away.
								if (lbox.SelectedItem == null && ImagesList != null && ImagesList.Count > 0)
									lbox.SelectedIndex = 0;
							}

							try
							{
								// The container can be null before the ListBox has generated it,
								// so focus is only moved when one exists.
								var container = lbox.ItemContainerGenerator.ContainerFromItem(lbox.SelectedItem);
								// передаем фокус в ListBox - чтобы стрелки вызывали перемещения по списку
								if (container != null)
									(container as IInputElement).Focus();
							}
							catch {}
						}
					}
					else
					{
						// закрываем режим просмотра содержимого текущей книги
						Visibility = Visibility.Collapsed;
					}
					break;

				// поймали нажатие клавиши
				case actType.KeyPress:
					// Escape in this mode hands control back to the library mode and marks the key
					// as handled.
					if ((Key)msg.param == Key.Escape && Visibility == Visibility.Visible)
					{
						MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode, null, null, null);
						msg.Handled = true;
					}
					break;
			}
		}

		/// <summary>
		/// Подгоняемое отображение
		/// </summary>
		public List<ImageInfo> ImagesList
		{
			get { return (List<ImageInfo>)GetValue(ImagesListProperty); }
			set { SetValue(ImagesListProperty, value); }
		}
		
		public static readonly DependencyProperty ImagesListProperty = DependencyProperty.Register("ImagesList", typeof(List<ImageInfo>),
			typeof(FotoMode), new PropertyMetadata(null, ShowNewImages));

		// переход на страницу, в которой находится текущая картинка
		private void ImShowClick(object sender, RoutedEventArgs e)
		{
			// Posting to the UI context sends the message after the click handler has returned.
			AppSettings.UiContext.Post(new SendOrPostCallback(DisplayPage), null);
		}

		// передать событие, чтобы включился нужный режим книги (подходящую книгу должна найти Collection)
		private void DisplayPage(object obj)
		{
			MessageRouter.SendMessage(actType.Execute, dataType.ShowImageInBook, lbox.SelectedItem, null, null);
		}

		private void lbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// selectedBook must already be set by a selected message before the list can change
			// selection.
			if (selectedBook.IsFB2)
			{
				showButton.IsEnabled = lbox.SelectedItem != null;
			}
		}

		private static void ShowNewImages(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			(obj as FotoMode).ComputeWindowSize();
		}

		public double CurrentHeight
		{
			get { return (double)GetValue(CurrentHeightProperty);}
			set { SetValue(CurrentHeightProperty, value); }
		}

		public static readonly DependencyProperty CurrentHeightProperty = DependencyProperty.Register("CurrentHeight", typeof(double),
			typeof(FotoMode), new PropertyMetadata(0d));

		public BookItem selectedBook { get; private set; }

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			quickLink.IsChecked = Visibility == Visibility.Visible;
		}

		#region масштабирование и переходы
		private void Grid_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Subtract)
				zoom.Value--;

			if (e.Key == Key.Add)
				zoom.Value++;

			if (e.Key == Key.Return)
				ImShowClick(null, null);

			// Ctrl+C - пересылка изображения в буфер
			if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) > 0)
				if (lbox.SelectedItem != null)
					CopyImage(lbox.SelectedItem, null);
		}

		/// <summary>
		/// Wired to MouseLeftButtonDown, so opening happens only on the second click of a double
		/// click.
		/// </summary>
		private void lbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount == 2)
				MessageRouter.SendMessage(actType.FileShow, dataType.Image, lbox.SelectedItem, null, null);
		}

		#endregion
		
		#region работа с изменением масштаба видимого участка
		// плавный масштаб
		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Item height is the tallest image scaled by the slider percent plus the fixed extra;
			// tallest 400 px at 50% with extraHeight 48 gives 248.
			CurrentHeight = maxHeight * zoom.Value / 100d + extraHeight;
			var item = lbox.SelectedItem;
			if (item != null)
				lbox.ScrollIntoView(item);
		}

		private void CopyImage(object sender, RoutedEventArgs e)
		{
			BitmapImage img;
			// Called with an ImageInfo from the keyboard path or with the menu item from the
			// context menu, whose DataContext holds the item.
			if (sender is ImageInfo)
				img = (sender as ImageInfo).Image;
			else
				img = ((sender as FrameworkElement).DataContext as ImageInfo).Image;
			Clipboard.SetImage(img);
		}

		private void StackPanel_KeyDown(object sender, KeyEventArgs e)
		{
		}
		#endregion
	}
}
