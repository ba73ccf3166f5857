using System;
using System.IO;
using System.Linq;
using System.Threading;
using MessageBus;
using SettingsStore;

namespace LightLib
{
    /// <summary>
    /// The program's start and end apart from the window: MainWindow calls these in this order. They
    /// touch no WPF type, so they run the same way without a window.
    /// </summary>
    internal static class Start
    {
        /// <summary>
        /// Before any screen is built: the screens read the settings, post to the UI context and run
        /// the changed callback from their constructors on. IsEnabled goes first, since Initialize
        /// makes the settings folder and files only while it is set.
        /// </summary>
        public static void Settings(SynchronizationContext ui, Action changed)
        {
            AppSettings.IsEnabled = true;
            AppSettings.Initialize();
            AppSettings.UiContext = ui;
            AppSettings.SetChangedCallback(changed);
        }

        /// <summary>
        /// Once every screen is registered: the markers read their lists, then each selects its
        /// saved entry (a source or a favourite loads it, a filter applies to it), then the library
        /// shows; last, the files named on the command line are opened.
        /// </summary>
        public static void Messages(string[] args)
        {
            MessageRouter.SendMessage(actType.init, dataType.baseData);
            MessageRouter.SendMessage(actType.init, dataType.sourceData);
            MessageRouter.SendMessage(actType.init, dataType.favoriteData);
            MessageRouter.SendMessage(actType.init, dataType.filterData);
            MessageRouter.SendMessage(actType.Modes, dataType.LibraryMode);
            AppSettings.WriteLastStart();
            OpenArgs(args);
        }

        /// <summary>A key press for the screens; true when one of them took it.</summary>
        public static bool KeyPress(object key)
        {
            var msg = new Message { action = actType.KeyPress, param = key };
            MessageRouter.Dispatch(msg);
            return msg.Handled;
        }

        /// <summary>The screens save their layout and close the history and the reader.</summary>
        public static void Close()
        {
            MainModel.IsClosing = true;
            MessageRouter.SendMessage(actType.Execute, dataType.CloseProgram);
            AppSettings.WriteLastExit();
        }

        /// <summary>
        /// Command-line arguments (the first is the program itself) go to the favourites, which
        /// add the files and open them.
        /// </summary>
        public static void OpenArgs(string[] args)
        {
            var files = args?.Skip(1).Where(s => s != "").ToList();
            if (files != null && files.Count > 0)
                MessageRouter.SendMessage(actType.Execute, dataType.OpenFileArgs, files);
        }

        /// <summary>
        /// Reads and removes the arguments file a second instance wrote before ending (App). A file
        /// that is missing or still being written is left to the next change.
        /// </summary>
        public static void ReadArgsFile()
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(AppSettings.GetArgsFile());
                File.Delete(AppSettings.GetArgsFile());
            }
            catch (Exception)
            {
                return;
            }
            OpenArgs(lines);
        }

        /// <summary>Reads each arguments file on the UI context as it comes.</summary>
        public static FileSystemWatcher WatchArgs()
        {
            var path = AppSettings.GetArgsFile();
            var watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
            FileSystemEventHandler read = (s, e) => AppSettings.UiContext.Post(o => ReadArgsFile(), null);
            watcher.Created += read;
            watcher.Changed += read;
            watcher.EnableRaisingEvents = true;
            return watcher;
        }
    }
}
