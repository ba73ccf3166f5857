/*
 * Shows an about dialog with the running assembly's version, plus a site link and a mail link that
 * open through explorer.exe or copy to the clipboard; Escape or the OK button closes it.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LParser {
	public partial class About: Window {
		public About() {
			InitializeComponent();

			var version = Assembly.GetExecutingAssembly().GetName().Version;
			// Version shows as Major.Minor, so 1.4.0 gives "1.4"; a build above zero is appended,
			// so 1.4.2 gives "1.4.2".
			versionBox.Text = version.Major.ToString() + "." + version.Minor.ToString();
			if (version.Build > 0) versionBox.Text = versionBox.Text + "." + version.Build.ToString();

			Loaded += (s, e) => {
			};
			PreviewKeyDown += (s, e) => {
				if (e.Key == Key.Escape) Close();
			};
		}
		/// <summary>
		/// Handles both enter and leave: underline on enter, none otherwise.
		/// </summary>
		private void linkEnter(object sender, MouseEventArgs e) {
			(sender as TextBlock).TextDecorations = e.RoutedEvent == Mouse.MouseEnterEvent ? TextDecorations.Underline : null;
		}
		private void siteClick(object sender, MouseButtonEventArgs e) {
			// The second press of a double click has ClickCount 2 and is skipped, so only one
			// window opens.
			if (e.ClickCount == 1) {
				Process p = new Process();
				p.StartInfo = new ProcessStartInfo("explorer.exe", siteBlock.Text);
				p.Start();
			}
		}
		private void siteCopyClick(object sender, RoutedEventArgs e) {
			Clipboard.SetText(siteBlock.Text);
		}
		private void mailClick(object sender, MouseButtonEventArgs e) {
			if (e.ClickCount == 1) {
				Process p = new Process();
				p.StartInfo = new ProcessStartInfo("explorer.exe", "mailto:" + (sender as TextBlock).Text);
				p.Start();
			}
		}
		private void mailCopyClick(object sender, RoutedEventArgs e) {
			// The copied text keeps the mailto: prefix, unlike the site copy.
			Clipboard.SetText("mailto:" + mailBlock.Text);
		}

		private void okClick(object sender, RoutedEventArgs e) {
			Close();
		}
	}
}
