/*
 * Holds one mutable string, passed to the constructor or SetValue and read by GetValue; null is
 * stored unchanged.
 */
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using LightLib;

namespace Models
{
class ValueHolder
	{
		private string value;

		public string GetValue()
		{
			return this.value;
		}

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
