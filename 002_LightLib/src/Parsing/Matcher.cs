/*
 * Base matcher whose TryMatch always returns null; subclasses override it to store the matched
 * text and return themselves on success.
 */
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using Models;
using LightLib;

namespace Parsing
{
	internal class Matcher
	{
		public Matcher()
		{
		}

		public string GetMatchedText()
		{
			return this.matchedText;
		}

		public void SetMatchedText(string text)
		{
			this.matchedText = text;
		}

		public virtual Matcher TryMatch(string text)
		{
			return null;
		}

		private string matchedText;
	}
}
