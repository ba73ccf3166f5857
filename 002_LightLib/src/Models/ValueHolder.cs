using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using LightLib;

namespace Models
{
/// <summary>
/// Plain mutable holder for one string; null is accepted and returned unchanged.
/// </summary>
class ValueHolder
	{
		// Field
		private string value;

		// Methods
		[SpecialName]
		public string GetValue()
		{
			return this.value;
		}

		[SpecialName]
		public void SetValue(string value)
		{
			this.value = value;
		}

		public ValueHolder(string value)
		{
			this.SetValue(value);
		}
	}
}
