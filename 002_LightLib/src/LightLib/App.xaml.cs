/*
 * Allows one running instance per install directory by holding a named mutex built from the base
 * directory path. A later launch that finds the mutex already held either shows a message (no
 * extra arguments) or writes its arguments to the args file that AppSettings provides, and then
 * kills itself. The first instance keeps the mutex until OnExit releases it. It also shows
 * unhandled UI-thread exceptions in a message box and sends failed assembly loads to
 * ResourceHandler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using SettingsStore;

namespace LightLib {
    public partial class App : Application {
        public Mutex mutex { get; set; }

        public App() {
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            // Windows mutex names cannot contain backslashes, so "C:\Apps\Light\" becomes
            // "c:/apps/light/"; lowercasing lets paths that differ only in case share one mutex.
            var mutexName = AppDomain.CurrentDomain.BaseDirectory.ToString()
                .ToLower()
                .Replace('\\', '/');

            bool createdMutex;
            // Requests initial ownership; createdMutex is false when another process already
            // created this name.
            mutex = new Mutex(true, mutexName, out createdMutex);

            if (!createdMutex) {
                // The first element is the executable path, so a count of 1 means no user
                // arguments were passed.
                var args = Environment.GetCommandLineArgs()
                    .Select((s) => s.ToString())
                    .Where(s => !string.IsNullOrEmpty(s)).ToList();

                if (args.Count == 1) {
                    MessageBox.Show(string.Format($"يبدو أنك قد أغلقت المشغل مؤخرا، المرجو الانتظار لثوان قليلة..", mutexName));
                } else {
                    try {
                        AppSettings.Initialize();
                        // The executable path is written too, one argument per line; any failure
                        // is ignored so this instance still exits.
                        File.WriteAllLines(AppSettings.GetArgsFile(), args);
                    } catch(Exception) {

                    }
                }

                // Kill ends the process at once, so WPF shutdown and OnExit never run here.
                Process.GetCurrentProcess().Kill();
                return;
            }

            GC.KeepAlive(mutex);
            // Registered only in the instance that owns the mutex.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
        }

        /// <summary>
        /// Handled is left false, so once the box is closed WPF still treats the exception as
        /// unhandled.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            var ex = e.Exception;
            var errorMessage = string.Concat(
                "جرى خطأ يرجى مشاركة التفاصيل التالية مع المطور:\n", ex.Message,
                "\n", ex.InnerException?.Message,
                "\n", ex.StackTrace,
                "\n", ex.TargetSite?.Name,
                "\n", e.Exception.ToString()
            );

            MessageBox.Show(errorMessage);
        }

        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args) {
            return ResourceHandler.LoadAssemblyFromResources(args.Name);
        }

        private Assembly Current_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args) {
            var assemblyName = new AssemblyName(args.Name).Name;
            var baseDirectory =
                Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.ToString()) +
                Path.DirectorySeparatorChar +
                "";
            var fullPath =
                baseDirectory +
                Path.DirectorySeparatorChar +
                "" +
                Path.DirectorySeparatorChar +
                assemblyName +
                ".dll";

            if (!File.Exists(fullPath)) {
                fullPath += ".dll";
            }

            if (!File.Exists(fullPath)) {
                return null;
            }

            return Assembly.LoadFrom(fullPath);
        }

        protected override void OnExit(ExitEventArgs e) {
            base.OnExit(e);
            try {
                // ReleaseMutex throws if the current thread does not own the mutex; that error is
                // ignored during exit.
                mutex?.ReleaseMutex();
            } catch {
            }
        }
    }
}
