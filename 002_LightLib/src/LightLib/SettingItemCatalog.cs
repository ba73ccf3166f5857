using System.IO;
using System.Threading.Tasks;
using ArchiveTraversal;


namespace LightLib {
	public class SettingItemCatalog : SettingItemBase {
		private void update(string catalog, int count) {
			// Count and details are both updated on the captured context so the UI sees them in
			// order.
			context?.Post(_ => {
				if (count > 0)
					Count += count;
				DetailsItems.Add(new ListData {
					Count = count.ToString(),
					Name = catalog
				});
			}, null);
		}

		protected override void read() {
			base.read();
			if (!Directory.Exists(Caption))
				return;

			Task.Factory.StartNew(
				() => { new ArchiveScanner(Caption, Caption, update); }
			);

		}

		public SettingItemCatalog(string path) : base(path) {
			IsOk = true;
		}
	}
}
