/*
 * A progress window whose Total and Progress dependency properties both start at 0. It exposes
 * IsStopped, which the stop button sets and nothing resets.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Base
{
	public partial class SaveBookWindow : Window
	{
		public SaveBookWindow()
		{
			this.InitializeComponent();
			base.Loaded += this.OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Clips the window to the border's measured size with 22-pixel rounded corners. This
			// runs on Loaded because ActualWidth and ActualHeight are 0 before layout.
			base.Clip = new RectangleGeometry(new Rect(new Size(this.border.ActualWidth, this.border.ActualHeight)), 22.0, 22.0);
			// Any failure to exclude the window from screen capture is ignored, so the window
			// still opens.
			try
			{
				NativeMethods.ExcludeFromCapture(this, true);
			}
			catch
			{
			}
		}

		/// <summary>The user asked to stop; read by the copying loop between books.</summary>
		public bool IsStopped { get; private set; }

		private void stopClick(object sender, RoutedEventArgs e)
		{
			this.IsStopped = true;
		}

		public int Total
		{
			get
			{
				return (int)base.GetValue(SaveBookWindow.TotalProperty);
			}
			set
			{
				base.SetValue(SaveBookWindow.TotalProperty, value);
			}
		}

		public int Progress
		{
			get
			{
				return (int)base.GetValue(SaveBookWindow.ProgressProperty);
			}
			set
			{
				base.SetValue(SaveBookWindow.ProgressProperty, value);
			}
		}

		static SaveBookWindow()
		{
			SaveBookWindow.TotalProperty = DependencyProperty.Register("Total", typeof(int), typeof(SaveBookWindow), new PropertyMetadata(0));
			SaveBookWindow.ProgressProperty = DependencyProperty.Register("Progress", typeof(int), typeof(SaveBookWindow), new PropertyMetadata(0));
		}

		public static readonly DependencyProperty TotalProperty;

		public static readonly DependencyProperty ProgressProperty;
	}
}
