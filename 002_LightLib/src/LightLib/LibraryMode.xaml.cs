/*
 * A mode panel that registers with the message router and shows itself only in library and setting
 * modes. It keeps its splitter layout (the marker column width and two row heights) and the marker
 * visibility flag in app settings. These are restored on the first Loaded event, saved on the
 * close-program message, and updated whenever the markers are toggled. The marker visibility
 * dependency property defaults to true and drives the three markers through bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using MessageBus;
using SettingsStore;

namespace LightLib {
	public partial class LibraryMode : UserControl, ILinker {
		public static readonly DependencyProperty IsMarkersVisibleProperty;
		/// <summary>
		/// Looked up in application resources when each instance is created; its checked state then
		/// follows this control's visibility.
		/// </summary>
		LinkCommand link_comm = Application.Current.TryFindResource(StringDecoder.StringTable.Get(1262098729 ^ 1262108261)) as LinkCommand;

		static LibraryMode () {
			IsMarkersVisibleProperty = DependencyProperty.Register(StringDecoder.StringTable.Get(1271552603 ^ 1271558707), typeof(bool), typeof(LibraryMode), new PropertyMetadata(true));
		}
		
		public LibraryMode () {
			MessageRouter.Register(this);
			InitializeComponent();
			// The markers bind the property itself: it is registered under another name, so a
			// binding by the name IsMarkersVisible would get no change notice.
			foreach (BaseMarker marker in new BaseMarker[] { source, filter, favorite }) {
				marker.SetBinding(VisibilityProperty, new Binding { Source = this, Path = new PropertyPath(IsMarkersVisibleProperty), Converter = (IValueConverter)FindResource("BoolToVisibility") });
				marker.SetBinding(BaseMarker.IsMarkerVisibleProperty, new Binding { Source = this, Path = new PropertyPath(IsMarkersVisibleProperty) });
			}
            // Layout restore and the link command sync are wired only when settings are enabled;
            // otherwise the sizes from XAML stay.
            if (AppSettings.IsEnabled) {
				Loaded += OnLoaded;
				IsVisibleChanged += (_sender, e) => {
					link_comm.IsChecked = Visibility == Visibility.Visible;
				};
			}
		}
        private void OnLoaded (object sender, RoutedEventArgs e) {
            // Unsubscribing at once applies the stored layout only on the first load, not each
            // time the control re-enters a visual tree.
            Loaded -= OnLoaded;
			IsMarkersVisible = AppSettings.ReadBool(StringDecoder.StringTable.Get(649354905 ^ 254580550 ^ 697888427), true).Value;
			// NaN as the default marks a missing stored width, which then falls back to Auto
			// sizing.
			double column_width = AppSettings.ReadDouble(StringDecoder.StringTable.Get(unchecked(-1763872540 - -713022478) ^ -1050842268), double.NaN);
			if (IsMarkersVisible) {
				if (double.IsNaN(column_width))
                    markersColumn.Width = GridLength.Auto;
				else
                    markersColumn.Width = new GridLength(column_width);
			}
            // Each row height falls back to 84 pixels when nothing is stored.
            sourceRow.Height = new GridLength(AppSettings.ReadDouble(StringDecoder.StringTable.Get(1863313440 ^ 1863307156), 84.0));
            favoriteRow.Height = new GridLength(AppSettings.ReadDouble(StringDecoder.StringTable.Get(unchecked(1788695444 - -1804927114) ^ -701336636), 84.0));
		}
		
		private void SaveLayout() {
			// The width is saved only while the markers are shown, so a hidden, caption-sized
			// column never overwrites the last open width.
			if (IsMarkersVisible) {
				AppSettings.SetValue(StringDecoder.StringTable.Get(276557605 ^ 276547763), markersColumn.ActualWidth);
			}
			AppSettings.SetValue(StringDecoder.StringTable.Get(-963317912 ^ -963327780), sourceRow.ActualHeight);
			AppSettings.SetValue(StringDecoder.StringTable.Get(276557605 ^ 276547839), favoriteRow.ActualHeight);
		}

        public void MsgListener(Message msg) {
			switch (msg.action) {
			case actType.Execute:
				if (msg.data == dataType.CloseProgram)
					SaveLayout();
				break;
			case actType.CanExecute:
				if (msg.data == dataType.LibraryMode)
					msg.result = true;
				break;
			case actType.Modes:
				// The panel is visible in setting mode too, but its markers are usable only in
				// library mode.
				if (msg.data == dataType.LibraryMode || msg.data == dataType.SettingMode)
                    Visibility = Visibility.Visible;
				else
                    Visibility = Visibility.Collapsed;
                markersGrid.IsEnabled = msg.data == dataType.LibraryMode;
				break;
			case actType.init:
				if (msg.data == dataType.Model)
                    markersGrid.IsEnabled = !(bool)msg.param;
				break;
			case actType.properties:
				if (msg.data == dataType.PropBackground) {
					Brush brush = msg.param as Brush;
					// A null or non-brush param clears the local value, so the inherited or styled
					// background shows again.
					if (brush == null)
                        oneGrid.ClearValue(Control.BackgroundProperty);
					else
                        oneGrid.Background = brush;
				}
				break;
			}
		}
		
        private void markersClick (object sender, RoutedEventArgs e) {
			if (IsMarkersVisible) {
                // ActualWidth keeps its old value until the next layout pass, so the open width is
                // still stored after switching to Auto.
                markersColumn.Width = GridLength.Auto;
				AppSettings.SetValue(StringDecoder.StringTable.Get(-963317912 ^ -963327746), markersColumn.ActualWidth);
				IsMarkersVisible = false;
				// The caption width becomes the minimum, so the collapsed column still shows its
				// caption.
				markersColumn.MinWidth = captionColumn.ActualWidth;
			}
            else {
				IsMarkersVisible = true;
				double column_width = AppSettings.ReadDouble(StringDecoder.StringTable.Get(-274782054 ^ -274788596), double.NaN);
                markersColumn.Width = new GridLength(column_width);
                markersColumn.MinWidth = 6.0;
			}
			// The flag is stored after either branch.
			AppSettings.SetValue(StringDecoder.StringTable.Get(-1035557311 ^ -283341746 ^ 760876411), IsMarkersVisible);
		}

        public bool IsMarkersVisible { 
			get { return (bool)GetValue(IsMarkersVisibleProperty); }
			set { SetValue(IsMarkersVisibleProperty, value); }
		}
		
		private void OnSizeChanged (object sender, SizeChangedEventArgs e) {
			// At least 100 pixels stay free for the rest of the panel: at a width of 350 the
			// column may grow to 250, and below 100 it is capped at 0.
			markersColumn.MaxWidth = Math.Max(0, ActualWidth - 100.0);
		}
	}
}
