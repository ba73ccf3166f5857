/*
 * Edits a publisher value made of three ';'-terminated fields: publisher, city and year. The three
 * boxes are filled on Load from field indexes 0 to 2 of the original string. OK rebuilds the
 * string into original, and Clear empties the boxes and confirms. Setting DialogResult is wrapped
 * in try because WPF throws when the window was not shown with ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using Base;

namespace Editor
{
	public partial class PublisherEditor : Window
	{
		public string original { get; set; }

		public PublisherEditor(string line)
		{	original = line;
			InitializeComponent();

			this.PreviewKeyDown += (sender, e) =>
			{	if(e.Key == Key.Escape) cancelClick(null, null);
			};

			this.Loaded += (c, e) =>
			{	publisher.Text = RecordBase.getPublisherIndex(original, 0);
				city.Text      = RecordBase.getPublisherIndex(original, 1);
				year.Text      = RecordBase.getPublisherIndex(original, 2);
			};

			this.Closed += (c, e) =>
			{
			};
		}

		/// <summary>
		/// Any ';' typed into a box becomes '.', so the fields always split back cleanly into
		/// three.
		/// </summary>
		void okClick(object sender, RoutedEventArgs e)
		{	original = publisher.Text.Trim().Replace(";", ".") + ";"
						+ city.Text.Trim().Replace(";", ".") + ";"
						+ year.Text.Trim().Replace(";", ".") + ";";
			// Three empty boxes produce ";;;", which is reduced to "".
			if(original.Length == 3) original = "";  // empty: all text removed

			try
			{	DialogResult = true;
			}
			catch {  }
			Close();
		}

		void cancelClick(object sender, RoutedEventArgs e)
		{	try
			{	DialogResult = false;
			}
			catch {  }
			Close();
		}

		/// <summary>
		/// Confirms at once, so original becomes "" and DialogResult is true.
		/// </summary>
		void clearClick(object sender, RoutedEventArgs e)
		{	publisher.Text = city.Text = year.Text = "";
			okClick(null, null);
		}
	}
}
