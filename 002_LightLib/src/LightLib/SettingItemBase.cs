/*
 * A list item for one path, holding a total count and detail rows for the UI. Each time the
 * caption is set, read runs again. It stops any running worker task and clears the results, so
 * subclasses can start a new scan. Workers watch the disposing flag to stop early.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace LightLib {
	public class SettingItemBase : INotifyPropertyChanged {
		private bool isOk;
		private string caption;
		private int count;
		protected SynchronizationContext context;
		private string infoText;
		private Task currentTask;
		private bool isDisposing;

		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsOk {
			get => isOk;
			set => isOk = value;
		}

		private void _onChangeProperty(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public virtual string Caption {
			get => caption;
			// A null value is stored as empty text, and every assignment starts a new read.
			set {
				caption = Param.EmptyIfNull(value);
				_onChangeProperty("Caption");
				read();
			}
		}

		public ObservableCollection<object> DetailsItems = new ObservableCollection<object>();

		public int Count {
			get => count;
			set {
				count = value;
				_onChangeProperty("Count");
			}
		}

		public string InfoText {
			get => infoText;
			set => infoText = value;
		}

		protected Task task {
			get => currentTask;
			set => currentTask = value;
		}

		protected bool IsDisposing {
			get => isDisposing;
			set => isDisposing = value;
		}

		public SettingItemBase(string path) {
			Caption = path;
			// The context is captured after the first read has started, so workers must read it
			// only when they post.
			context = SynchronizationContext.Current;
		}

		/// <summary>
		/// Only raises the flag. Workers stop at their next check and clear the task themselves.
		/// </summary>
		public void dispose() {
			IsDisposing = true;
		}

		/// <summary>
		/// Blocks the caller, polling every 33 ms, until the worker clears the task. Raising the
		/// flag first makes a running worker stop sooner.
		/// </summary>
		protected virtual void read() {
			IsDisposing = true;
			while (task != null)
				Thread.Sleep(33);
			IsDisposing = false;
			DetailsItems.Clear();
			InfoText = null;
			Count = 0;
		}
	}
}
