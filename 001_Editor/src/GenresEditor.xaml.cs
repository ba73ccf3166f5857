using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using Base;

namespace Editor
{
	public partial class GenresEditor : Window
	{
		public string original { get; set; }

		GenresCollection GenresList { get; set; }
		public ObservableCollection<Genre> displayList { get; set; } = new ObservableCollection<Genre>();
		public List<Genre> genresList { get; set; } = new List<Genre>();

		/// <summary>
		/// Parses the incoming line into the genres it names, marks them as original and checks
		/// them before the window is built, so the bindings find ready data.
		/// </summary>
		public GenresEditor(string line)
		{	original = line;
			GenresList = new GenresCollection(line);

			// Must run before refresh: it fills the flat genresList that refresh and clear walk.
			fillOriginal();
			refresh();

			InitializeComponent();

			this.PreviewKeyDown += (sender, e) =>
			{	if(e.Key == Key.Escape) closeClick(null, null);
			};

			this.Loaded += (c, e) =>
			{
				datatree.ItemsSource = TitleGenres.GenresList;
				// Posted rather than run inline, because tree item containers are not generated
				// yet inside Loaded; ContainerFromItem would return null.
				config.context.Post((f) =>   // expand tree items containing checked genres
				{
					foreach(TitleGenre title in datatree.Items)
					{	if(title.GenreList.FirstOrDefault(g => GenresList.array.Any(_g => _g.code == g.code)) != null)
						{	if(datatree.ItemContainerGenerator.ContainerFromItem(title) is TreeViewItem item) item.IsExpanded = true;
						}
					}
				}, null);
			};

			this.Closed += (c, e) =>
			{
			};
		}

		/// <summary>
		/// Restores checks to exactly the genres of the incoming line; codes not present in the
		/// tree are ignored.
		/// </summary>
		void refresh(object sender = null, RoutedEventArgs e = null)    // set checks state
		{	clear();  // uncheck all
			foreach(Genre fbgenre in GenresList.array) // set checked genres
			{	var genre = genresList.FirstOrDefault(g => g.code == fbgenre.code);
				if(genre != null) genre.IsChecked = true;
			}

			fillDisplayList();
		}
		void clear(object sender = null, RoutedEventArgs e = null)  // unchecks all
		{	foreach(Genre genre in genresList) genre.IsChecked = false;
			fillDisplayList();
		}

		/// <summary>
		/// Flags are cleared first because titles and genres come from the shared TitleGenres lists whose
		/// state may remain from an earlier dialog.
		/// </summary>
		void fillOriginal()  // viz original.
		{	foreach(TitleGenre title in TitleGenres.GenresList)
			{	title.IsOriginal = false;                          // JIC
				genresList.AddRange(title.GenreList);            // collect all genres in flat list.
			}

			foreach(Genre genre in genresList)  genre.IsOriginal = false;  //JIC

			foreach(Genre fbgenre in GenresList.array)  // mark as original from FB
			{	var genre = genresList.FirstOrDefault(g => g.code == fbgenre.code); // find genre with code from fb list
				if(genre == null) continue;
				genre.IsOriginal = true;
				genre.title.IsOriginal = true;
			}
		}

		/// <summary>
		/// Rebuilds the selection in tree order, not in click order; only the last item shows no ";
		/// " separator.
		/// </summary>
		void fillDisplayList(object sender = null, RoutedEventArgs e = null)   // displayList collect items for visualisation
		{	displayList.Clear();
			foreach(Genre genre in genresList)
			{	if(genre.IsChecked)
				{	displayList.Add(genre);
					genre.IsLast = false;                             //JIC
				}
			}
			if(displayList.Count > 0) displayList.Last().IsLast = true;   // for symbol Alt+Plus for last char.
		}

		/// <summary>
		/// The result is each checked code followed by ":", e.g. two genres give "a:b:"; with
		/// nothing checked it becomes an empty string.
		/// </summary>
		void okClick(object sender, RoutedEventArgs e)
		{	original = "";                             // ready to use
			foreach(Genre genre in displayList) original += genre.code + ":";

			DialogResult = true;
			Close();
		}

		void closeClick(object sender, RoutedEventArgs e)
		{	DialogResult = false;
			Close();
		}

		void genresToolTipOpen(object sender, ToolTipEventArgs e)
		{	if(display.ActualWidth <= display.DesiredSize.Width + 1) // not whole content visible
			{	var tooltip = FindResource("displayToolTip") as ItemsControl;
				tooltip.ItemsSource = displayList;
				(sender as FrameworkElement).ToolTip = tooltip;  // custom tooltip for showing items.
				return;
			}
			e.Handled = true;  // don't open
		}

		void expandClick(object sender, RoutedEventArgs e)
		{	string ex = (sender as ButtonBase).CommandParameter.ToString();
			foreach( var tvi in datatree.Items )           // else only TitileGenre items
			{	if(datatree.ItemContainerGenerator.ContainerFromItem(tvi) is TreeViewItem item) item.IsExpanded = (ex == "1") ? true : false;
			}
		}
	}
}
