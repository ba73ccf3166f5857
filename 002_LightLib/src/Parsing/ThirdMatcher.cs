/*
 * Returns itself after storing the input when the input exactly equals its fixed word; otherwise
 * returns null and stores nothing.
 */
using System;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using LightLib;

namespace Parsing
{
	internal class ThirdMatcher : Matcher
	{
		public override Matcher TryMatch(string text)
		{
			if (string.Equals(text, "نقي"))
			{
				SetMatchedText(text);
				return this;
			}
			return null;
		}
	}
}
