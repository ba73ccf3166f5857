/*
 * Orders Record rows for a DataGrid column and holds two small data groups. GenericSort picks a
 * key chain from its sortMode and keeps processed records apart from the rest. It flips the sign
 * of every result when the column is marked Ascending. EditedSort only separates edited records
 * from unedited ones.
 */
using Base;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Path = System.IO.Path;

namespace Editor
{
	public class infoRecordsStatus
	{
		public int total;
		public int init;
		public int error;
	}

	public class infoLocalIndex
	{
		public Inpx book;
		public Inpx edit;
		public Annos anno;
	}

	public class GenericSort : IComparer<Record>
	{
		protected DataGridColumn column;
		protected ListSortDirection? direction;
		protected sortMode Mode;

		/// <summary>
		/// The column's direction is read once here, with Descending used when it has none;
		/// resetDirection works from this saved value, not from the column's current one.
		/// </summary>
		public GenericSort(DataGridColumn col, sortMode mode = sortMode.str)
		{
			column = col;
			Mode = mode;
			direction = column.SortDirection;
			direction = direction == null ? ListSortDirection.Descending : direction;
		}

		public void resetDirection()
		{
			// Sets the column to the opposite of the saved direction, so a saved Descending gives
			// Ascending.
			column.SortDirection = direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
		}

		public virtual int Compare(Record x, Record y)
		{
			long comp = 0;
			// Processed records are separated from all others before any key is compared, and two
			// processed records tie.
			if (x.Status == recordStatus.processed || y.Status == recordStatus.processed)
			{
				if (x.Status == recordStatus.processed && y.Status != recordStatus.processed)
					comp = -1;
				if (y.Status == recordStatus.processed && x.Status != recordStatus.processed)
					comp = 1;
				if (x.Status == recordStatus.processed && y.Status == recordStatus.processed)
					comp = 0;
			}
			else
			{
				switch (Mode)
				{
					case sortMode.str:
						comp = string.Compare(x.sortString, y.sortString, true);
						break;

					case sortMode.str2:
						comp = string.Compare(x.sortString, y.sortString, true);
						if (comp == 0)
							comp = string.Compare(x.sortString_1, y.sortString_1, true);
						break;

					case sortMode.num_str:
						long xx = x.sortNumber;
						long yy = y.sortNumber;
						// Numbers are compared only when both are non-negative; a negative one
						// falls back to the string key. For example, 3 against 10 gives -7.
						if (xx >= 0 && yy >= 0)
							comp = xx - yy;
						else
							comp = string.Compare(x.sortString, y.sortString, true);
						break;

					case sortMode.str_num:
						comp = string.Compare(x.sortString, y.sortString, true);
						if (comp == 0)
						{
							xx = x.sortNumber;
							yy = y.sortNumber;
							if (xx >= 0 && yy >= 0)
								comp = xx - yy;
						}
						break;

					case sortMode.num_str2:
						xx = x.sortNumber;
						yy = y.sortNumber;
						if (xx >= 0 && yy >= 0)
							comp = xx - yy;
						if (comp == 0)
							comp = string.Compare(x.sortString, y.sortString, true);
						if (comp == 0)
							comp = string.Compare(x.sortString_1, y.sortString_1, true);
						break;

					case sortMode.str_num_str2:
						comp = string.Compare(x.sortString, y.sortString, true);
						if (comp == 0)
						{
							xx = x.sortNumber;
							yy = y.sortNumber;
							if (xx >= 0 && yy >= 0)
								comp = xx - yy;
							if (comp == 0)
								comp = string.Compare(x.sortString_1, y.sortString_1, true);
						}
						break;
				}
			}

			// The sign flips for Ascending, so 3 against 10 returns 7 and 10 sorts first;
			// processed records then move to the end.
			return (column.SortDirection == ListSortDirection.Ascending) ? -(int)comp : (int)comp;
		}
	}

	public class EditedSort : IComparer<Record>
	{
		public int Compare(Record x, Record y)
		{
			// Edited records come first, and two records of the same kind compare equal.
			if (x.IsEdited && !y.IsEdited)
				return -1;
			else if (!x.IsEdited && y.IsEdited)
				return 1;

			return 0;
		}
	}
}
