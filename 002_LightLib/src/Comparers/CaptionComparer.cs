using LightLib;
using System.Collections.Generic;

namespace Comparers
{
	class CaptionComparer : IComparer<BaseData>
	{
		public int Compare(BaseData a, BaseData b)
		{
			if (a.IsStatic && !b.IsStatic) return -1;
			if (b.IsStatic && !a.IsStatic) return 1;
			// Static entries sort ahead of all others; among themselves, as among the others, by
			// caption.
			return string.Compare(a.Caption, b.Caption);
		}
	}
}
