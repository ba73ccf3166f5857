/*
 * A DataGrid template column that saves its width, display position and visibility to AppSettings
 * under keys made from ConfigName plus "width", "index" or "visible". Nothing is saved until init
 * has run. init restores the saved values and then lets OnPropertyChanged save each later change.
 * Visibility is driven through IsVisibling, which IsChecked reads and writes, and IsAlwaysVisible
 * keeps it on. A restored display index is only kept in configDisplayIndex and is not applied to
 * DisplayIndex.
 */
using System.Windows;
using System.Windows.Controls;
using SettingsStore;

namespace LightLib
{
	public class GridTemplateColumn : DataGridTemplateColumn
	{
		private int MaxIndex
		{
			get
			{
				return this.maxIndex;
			}
			set
			{
				this.maxIndex = value;
			}
		}

		private bool IsInitialized
		{
			get
			{
				return this.initialized;
			}
			set
			{
				this.initialized = value;
			}
		}

		public int configDisplayIndex
		{
			get
			{
				return this.displayIndexValue;
			}
			set
			{
				this.displayIndexValue = value;
			}
		}

		/// <summary>
		/// Runs for every dependency property change, but saving starts only after init sets
		/// IsInitialized, so values applied while the column is being built are not written. With
		/// ConfigName "price", a resize stores the new ActualWidth under "pricewidth".
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (!this.IsInitialized)
			{
				return;
			}
			if (e.Property == DataGridColumn.ActualWidthProperty)
			{
				AppSettings.SetValue(this.ConfigName + "width", e.NewValue);
			}
			if (e.Property == DataGridColumn.DisplayIndexProperty)
			{
				AppSettings.SetValue(this.ConfigName + "index", e.NewValue);
			}
			if (e.Property == GridTemplateColumn.IsVisiblingProperty)
			{
				// Forcing IsVisibling back to true re-enters this method. That second pass sets
				// the same value, so no further change event fires, and neither Visibility nor the
				// setting is touched.
				if (this.IsAlwaysVisible)
				{
					this.IsVisibling = true;
				}
				else
				{
					base.Visibility = this.IsVisibling ? Visibility.Visible : Visibility.Collapsed;
					AppSettings.SetValue(this.ConfigName + "visible", this.IsVisibling);
				}
			}
		}

		public void init(int idx, int maxindex)
		{
			this.MaxIndex = maxindex;
			// Auto, star and other non-pixel widths become 133 pixels here. A saved width read
			// further down replaces this value.
			if (base.Width.UnitType != DataGridLengthUnitType.Pixel)
			{
				base.Width = new DataGridLength(133.0, DataGridLengthUnitType.Pixel);
			}
			// This flag is set before the saved values are read, so restoring visibility and width
			// also goes through OnPropertyChanged and writes them back. The 133-pixel fallback
			// above comes earlier and is not saved.
			this.IsInitialized = true;
			bool? visible = AppSettings.ReadBool(this.ConfigName + "visible", null);
			if (visible == null)
			{
				visible = true;
			}
			this.IsVisibling = visible.Value;
			int index = AppSettings.ReadInt(this.ConfigName + "index", -1);
			if (index != -1)
			{
				this.configDisplayIndex = index;
			}
			double width = AppSettings.ReadDouble(this.ConfigName + "width", -1.0);
			// -1 marks a missing entry, while a stored 0 is still applied.
			if (width >= 0.0)
			{
				base.Width = new DataGridLength(width, DataGridLengthUnitType.Pixel);
			}
		}

		public string DisplayMenuHeader
		{
			get
			{
				// Falls back to the header's text, and is null when both are null.
				return this.displayMenuHeader ?? this.Header?.ToString();
			}
			set
			{
				this.displayMenuHeader = value;
			}
		}

		static GridTemplateColumn()
		{
			GridTemplateColumn.ConfigNameProperty = DependencyProperty.Register("ConfigName", typeof(string), typeof(GridTemplateColumn), new PropertyMetadata(""));
			GridTemplateColumn.IsAlwaysVisibleProperty = DependencyProperty.Register("IsAlwaysVisible", typeof(bool), typeof(GridTemplateColumn), new PropertyMetadata(false));
			GridTemplateColumn.IsVisiblingProperty = DependencyProperty.Register("IsVisibling", typeof(bool), typeof(GridTemplateColumn), new PropertyMetadata(true));
		}

		public string ConfigName
		{
			get
			{
				return (string)base.GetValue(GridTemplateColumn.ConfigNameProperty);
			}
			set
			{
				base.SetValue(GridTemplateColumn.ConfigNameProperty, value);
			}
		}

		public bool IsAlwaysVisible
		{
			get
			{
				return (bool)base.GetValue(GridTemplateColumn.IsAlwaysVisibleProperty);
			}
			set
			{
				base.SetValue(GridTemplateColumn.IsAlwaysVisibleProperty, value);
			}
		}

		public bool IsVisibling
		{
			get
			{
				return (bool)base.GetValue(GridTemplateColumn.IsVisiblingProperty);
			}
			set
			{
				base.SetValue(GridTemplateColumn.IsVisiblingProperty, value);
			}
		}

		public bool IsChecked
		{
			get
			{
				return this.IsVisibling;
			}
			set
			{
				this.IsVisibling = value;
			}
		}

		private int displayIndexValue;

		public static readonly DependencyProperty ConfigNameProperty;

		public static readonly DependencyProperty IsAlwaysVisibleProperty;

		public static readonly DependencyProperty IsVisiblingProperty;

		private string displayMenuHeader;

		private int maxIndex;

		private bool initialized;
	}
}
