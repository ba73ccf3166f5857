/*
 * A WPF user control that edits one field of a record, chosen by Id, through an IEditor, with the
 * book's value shown beside the edited value. Edit reads the value with getValue and formats it
 * with RecordBase.Display, and writes go straight to setValue. On load, the ocena and publisher
 * fields make the text box read-only and take their changes through a dialog, while the other
 * fields hide the add panel. editChanged restyles the book value and caption whenever an edit
 * value is present. Id is read in the Loaded handler, so it must be set before the control loads.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Editor
{
	public partial class EditControl : UserControl, INotifyPropertyChanged
	{
		// custom properties
		// properties bound in xaml
		public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string),
			typeof(EditControl), new PropertyMetadata("Caption"));

		public static readonly DependencyProperty DetailsProperty = DependencyProperty.Register("Details", typeof(string),
			typeof(EditControl), new PropertyMetadata(null));

		public static readonly DependencyProperty EditorProperty = DependencyProperty.Register("Editor", typeof(IEditor),
			typeof(EditControl), new PropertyMetadata(null));


		public Base.desc  Id { get; set; }
		public string Book { get => Base.RecordBase.Display(Editor?.getBookValue(Id), Id)?.ToString(); }
		public string Edit
		{
			get
			{
				var v = Editor?.getValue(Id);
				// For ocena, a blank stored value shows as an empty string rather than whatever
				// Display returns.
				if (Id == Base.desc.ocena && string.IsNullOrWhiteSpace(v))
					return "";
				var x = Base.RecordBase.Display(v, Id)?.ToString();
				// For rate, a stored "0" is shown literally instead of through Display's
				// formatting.
				if (Id == Base.desc.rate && v == "0")
					return "0";
				return x;
			}
			set => Editor.setValue(Id, value);
		}

		public EditControl()
		{
			InitializeComponent();
			Loaded += _Loaded;
		}
		void _Loaded(object sender, RoutedEventArgs e)
		{
			Update();
			if (Id == Base.desc.ocena || Id == Base.desc.publisher)
			{
				editBox.IsReadOnly = true;
				editBox.IsTabStop = false;
				// Removing endEdit from LostFocus means leaving the box never parses its text, so
				// these fields change only through moreClick or clearClick.
				editBox.LostFocus -= endEdit;
			}
			else
				addPanel.Visibility = Visibility.Collapsed;
			// Applies the initial styling to match the loaded text; editChanged ignores both
			// arguments.
			editChanged(null, null);
		}
		void endEdit(object sender, RoutedEventArgs e)
		{
			var v = editBox.Text;
			if (string.IsNullOrWhiteSpace(v))
				Edit = "";
			else
			{
				// DisplayToInp may rewrite v by ref. On false, the rewritten v is shown as the
				// error, the box is cleared, and the stored value stays as it was.
				if (Base.RecordBase.DisplayToInp(Id, ref v))
					Edit = v;
				else
				{
					MessageBox.Show(v, "Ошибка ввода");
					editBox.Text = "";
				}
			}
			// Raising Edit re-reads the stored value so the box shows its normalized form.
			SetProperty("Edit");
		}
				
		// property implementation
		public string Caption
		{
			get => (string)GetValue(CaptionProperty);
			set => SetValue(CaptionProperty, value);
		}
		public string Details
		{
			get => (string)GetValue(DetailsProperty);
			set => SetValue(DetailsProperty, value);
		}
		internal void Update()
		{
			SetProperty("Book");
			SetProperty("Edit");
		}
		public IEditor Editor
		{
			get => (IEditor)GetValue(EditorProperty);
			set => SetValue(EditorProperty, value);
		}

		// property changed implementation
		public event PropertyChangedEventHandler PropertyChanged;
		public virtual void SetProperty(string prop)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
		}
		void tooltipOpen(object sender, ToolTipEventArgs e)
		{
			var t = sender as TextBox;
			// When the text needs less width than the box has, the tooltip is cancelled.
			if (t.DesiredSize.Width < t.ActualWidth)
			{
				e.Handled = true;
				return;
			}
			t.ToolTip = t.Text;
		}

		private void editChanged(object sender, TextChangedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(editBox.Text))
			{
				bookBox.ClearValue(TextBox.FontStyleProperty);
				bookBox.ClearValue(TextBox.ForegroundProperty);
				captionRun.ClearValue(TextBlock.FontWeightProperty);
			}
			else
			{
				bookBox.FontStyle = FontStyles.Italic;
				bookBox.Foreground = SystemColors.GrayTextBrush;
				captionRun.FontWeight = FontWeights.Bold;
			}
			clearButton.IsEnabled = !string.IsNullOrWhiteSpace(editBox.Text);
		}

		private void moreClick(object sender, RoutedEventArgs e)
		{
			if (Id == Base.desc.ocena) //genre
			{
				var v = Editor.getValue(Id);
				// An empty edit value makes the dialog start from the book's value.
				if (string.IsNullOrWhiteSpace(v))
					v = Editor.getBookValue(Id);
				GenresEditor gwin = new GenresEditor(v) { Owner = Editor as Window };
				// Only a true result stores the dialog's original value.
				if (gwin.ShowDialog().Value)
				{
					v = gwin.original;
					Editor.setValue(Id, v);
					SetProperty("Edit");
				}
			}
			if (Id == Base.desc.publisher)  //publisher
			{
				var v = Editor.getValue(Id);
				if (string.IsNullOrWhiteSpace(v))
					v = Editor.getBookValue(Id);
				PublisherEditor gwin = new PublisherEditor(v) { Owner = Editor as Window };
				if (gwin.ShowDialog().Value)
				{
					v = gwin.original;
					Editor.setValue(Id, v);
					SetProperty("Edit");
				}
			}
		}

		private void mouseClick(object sender, MouseButtonEventArgs e)
		{
			// A single click opens the dialog only when moreButton is visible.
			if (e.ClickCount == 1 && moreButton.Visibility == Visibility.Visible)
				moreClick(null, null);
		}

		private void clearClick(object sender, RoutedEventArgs e)
		{
			Edit = "";
			SetProperty("Edit");
		}
	}
}
