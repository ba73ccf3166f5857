using System.IO;
using System.Threading.Tasks;
using ArchiveTraversal;


namespace LightLib {
	public class SettingItemCatalog : SettingItemBase {
		private void update(string catalog, int count) {
			// Count and details are both updated on the captured context so the UI sees them in
			// order. Once a new read or a dispose is asked for, the scan's counts are dropped.
			if (IsDisposing)
				return;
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

			// Stored before it starts and cleared when the scan ends, so base read waits for it.
			task = new Task(
				() => { new ArchiveScanner(Caption, Caption, update); task = null; }
			);
			task.Start();

		}

		public SettingItemCatalog(string path) : base(path) {
			IsOk = true;
		}
	}
}
