/*
 * One details row: a name and its count, both kept as text.
 */
namespace LightLib {
	public class ListData {
		private string count;
		private string name;

		public string Count {
			get => count;
			set => count = value;
		}

		public string Name {
			get => name;
			set => name = value;
		}
	}
}
