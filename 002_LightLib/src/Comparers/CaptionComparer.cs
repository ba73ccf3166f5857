using LightLib;
using System.Collections.Generic;

namespace Comparers
{
	class CaptionComparer : IComparer<BaseData>
	{
		public int Compare(BaseData a, BaseData b)
		{
			if (a.IsStatic) return -1;
			if (b.IsStatic) return 1;
			// Static entries sort ahead of all others; when both are static, a is reported first
			// either way, so their relative order is not stable.
			return string.Compare(a.Caption, b.Caption);
		}
	}
}
