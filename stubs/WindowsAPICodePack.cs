// Stands in for the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs and .Shell), which no
// package registry serves: CommonOpenFileDialog and CommonFileDialogResult with the members the callers
// use. The work is handed on to WPF's own Microsoft.Win32.OpenFolderDialog / OpenFileDialog.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs {
	public enum CommonFileDialogResult { None, Ok, Cancel }

	public class CommonOpenFileDialog {
		public string Title { get; set; }
		public bool IsFolderPicker { get; set; }
		public bool Multiselect { get; set; }
		public string InitialDirectory { get; set; }
		public string DefaultDirectory { get; set; }
		// The WPF dialogs show file-system items only, so this is kept but has no effect.
		public bool AllowNonFileSystemItems { get; set; }
		public bool AddToMostRecentlyUsedList { get; set; } = true;
		public bool EnsurePathExists { get; set; }
		// The chosen folder (folder picker) or file.
		public string FileName { get; private set; }

		public CommonFileDialogResult ShowDialog() {
			CommonItemDialog dlg = IsFolderPicker
				? new OpenFolderDialog { Multiselect = Multiselect }
				: new OpenFileDialog { Multiselect = Multiselect, CheckPathExists = EnsurePathExists };
			dlg.Title = Title;
			dlg.InitialDirectory = InitialDirectory;
			dlg.DefaultDirectory = DefaultDirectory;
			dlg.AddToRecent = AddToMostRecentlyUsedList;
			if (dlg.ShowDialog() != true)
				return CommonFileDialogResult.Cancel;
			FileName = dlg is OpenFolderDialog folder ? folder.FolderName : ((OpenFileDialog)dlg).FileName;
			return CommonFileDialogResult.Ok;
		}
	}
}

namespace Microsoft.WindowsAPICodePack.Shell {
	// Preview.xaml.cs imports this namespace but uses nothing from it; this type only makes it exist.
	static class ShellNamespace { }
}
