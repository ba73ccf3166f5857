/*
 * Matches only text exactly equal to its fixed word, using an ordinal comparison; then stores it
 * and returns itself, otherwise null.
 */
using System;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using LightLib;

namespace Parsing
{
	internal class FirstMatcher : Matcher
	{
		public override Matcher TryMatch(string text)
		{
			if (string.Equals(text, "هائي"))
			{
				SetMatchedText(text);
				return this;
			}
			return null;
		}
	}
}
