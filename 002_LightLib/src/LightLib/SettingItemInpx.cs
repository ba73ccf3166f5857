using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace LightLib {
	public class SettingItemInpx : SettingItemBase {
		private List<string> inpFiles;

		protected override void read() {
			base.read();


			try {
				if (!File.Exists(Caption))
					return;
			}
			catch {
				return;
			}


			var stopwatch = Stopwatch.StartNew();
			var zipAlt = Base.ZipAlt.getZipAlt(Caption, false);
			if (zipAlt == null || zipAlt.IsEmpty)
				return;
			inpFiles = zipAlt.GetEntries(".inp").ToList();
			// Timing covers only opening the archive and listing entries; the loop restarts it.
			stopwatch?.Stop();
			if (inpFiles.Count == 0)
				return;
			IsOk = true;
			// The task is stored before it starts, so a worker that ends at once does not have its
			// clearing of task overwritten.
			task = new Task(
				() => {
					stopwatch = Stopwatch.StartNew();
					foreach (var item in inpFiles) {
						var streamReader = zipAlt.getStream(item) is Stream stream ? new StreamReader(stream) : null;
						// Records are counted as newline characters, so a last line without a
						// newline is not counted; an entry that can't be read counts none.
						int num = streamReader?.ReadToEnd().Sum(c => c == '\n' ? 1 : 0) ?? 0;
						// Count is raised from the worker thread, so change notifications fire off
						// the UI thread.
						Count += num;
						context?.Post(_ => DetailsItems.Add(new ListData {
							Count = num.ToString(),
							Name = item
						}), null);
						streamReader?.Close();
						// Checked after each entry, so a dispose request stops at the next file
						// boundary.
						if (IsDisposing)
							break;
					}
					stopwatch?.Stop();
					// Clearing task releases a read waiting in the base class.
					task = null;
					zipAlt.Dispose();


				}
			);
			task.Start();
		}

		public SettingItemInpx(string path) : base(path) {
			IsOk = true;
		}
	}
}
