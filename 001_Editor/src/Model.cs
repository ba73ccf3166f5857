/*
 * Runs the editor's book library as one bindable WPF model. A background task scans a root folder
 * into a RootFolder tree and loads three archives in parallel: the main index, the edit index and
 * the annotations. It then reconciles them with the tree, and later rewrites them in Save. The
 * tree reports back through Listener, which keeps TotalBooks, Progress and IsCompleted up to date
 * and passes other messages on to ParentListener. Flags such as IsBusy and IsLocked gate the
 * commands while a task runs. UI work goes through config.context with Send, which waits, or Post,
 * which queues.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Editor
{
    /// <summary>
    /// Root, bookZip, editZip and annoZip are shared by all operations. Each long operation sets
    /// IsBusy before it touches them, and Close nulls Root and both indexes.
    /// </summary>
    public class Model : INotifyPropertyChanged
    {
        bool _IsBusy = false;
        bool _IsLocked = false;
        bool _IsCompleted = false;
        int _TotalBooks = 0;        
        public bool IsApp { get; set; } = false;
        bool _IsInit = false;
        bool _IsInitRecord = false;
        /// <summary>
        /// Read only by Ok. When it is true, Ok just saves and does not finish reading records
        /// first.
        /// </summary>
        public bool IsSetting { get; set; } = false;
        public RootFolder Root { get; set; } = null;

        public Inpx bookZip { get; set; }
        public Inpx editZip { get; set; }
        public Annos annoZip { get; set; }
        public List<RootFolder> rootList { get; set; }
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                SetProperty("IsBusy");
                SetProperty("IsFree");
                // оповестить слушателя что запустили долгую задачу
                // слушатель должен заблокировать дерево
                if (ParentListener != null) config.context.Send( c => ParentListener?.Invoke(null, Msg.IsBusy, value), null);
                // Asks WPF to re-evaluate command CanExecute, so buttons that depend on IsBusy or
                // IsFree refresh even when the change comes from a worker thread.
                CommandManager.InvalidateRequerySuggested();
            }
        }
        public bool IsFree
        {
            // Has no backing field, so the IsBusy setter raises its change notification.
            get { return !IsBusy; }
        }
        public bool IsLocked
        {
            get { return _IsLocked; }
            set
            {
                _IsLocked = value;
                SetProperty("IsLocked");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public int initTime { get; set; } = 0;
        public int fb2Time { get; set; } = 0;
        public bool IsCompleted
        {
            get { return _IsCompleted; }
            set
            {
                _IsCompleted = value;
                SetProperty("IsCompleted");
            }
        }
        public bool IsEditMode { get; set; } = false;
        public int TotalBooks
        {
            get { return _TotalBooks; }
            set
            {
                _TotalBooks = value;
                SetProperty("TotalBooks");
            }
        }
        public bool IsInit
        {
            get { return _IsInit; }
            set
            {
                _IsInit = value;
                SetProperty("IsInit");
            }
        }
        public bool IsInitRecord
        {
            get { return _IsInitRecord; }
            set
            {
                _IsInitRecord = value;
                SetProperty("IsInitRecord");
            }
        }
        public double Progress
        {
            get { return _Progress; }
            set
            {
                _Progress = value;
                SetProperty("Progress");
            }
        }
        public bool HasProgress
        {
            get { return _HasProgress; }
            set
            {
                _HasProgress = value;
                // Each new progress run starts its running sum from zero, so the percentage
                // computed in Listener restarts at 0.
                currentProgress = 0;
                SetProperty("HasProgress");
            }
        }

        // включим обработчик вызывая парента
        public Func<BaseFolder, Msg, object, object> ParentListener = null;

        /// <summary>
        /// Running sum of the counts carried by Msg.progress messages since HasProgress was last
        /// set.
        /// </summary>
        int currentProgress { get; set; } = 0;
        double _Progress = 0;
        bool _HasProgress = false;
        /// <summary>
        /// When true, Listener stops forwarding to ParentListener, and init and initRecords skip
        /// their UI-thread property notifications.
        /// </summary>
        protected bool IsInstance { get; set; } = false;

        public Model() { }

        /// <summary>
        /// строит пустой класс для запуска задания в отдельном потоке,
        /// синхронизация асинхронных вызовов данного потока 
        /// и вызывающего ничего не сообщая 
        /// </summary>
        /// <param name="doEvents"></param>
        public Model(Action doEvents)
        {
            config.init();
            // Every later Send and Post goes to this captured context, so the constructor must run
            // on the thread that should receive them. If that thread has no context, Current is
            // null.
            config.context = SynchronizationContext.Current;
            config.DoEvents = doEvents;
            IsInstance = true;
        }

        //---------------------------- начало БРОКЕРА  ------------------------------------------------
        public object Listener(BaseFolder folder, Msg msg, object param)
        {
            // Handled entirely here and never forwarded. It recounts the tree and derives
            // IsCompleted and Progress from Root's counters.
            if (msg == Msg.initSelfRecord)
            {
                Root.QueryChild(Msg.infoStatus);
                IsCompleted = Root.TotalBooks == Root.InitBooks ? true : false;
                // The guard avoids dividing by zero on an empty library. For example, 150
                // initialised books out of 400 gives 37 when both counts are integers.
                if (Root.TotalBooks > 0)
                    Progress = 100 * Root.InitBooks / Root.TotalBooks;

                return null;
            }
            // Answered locally, so the tree can ask for edit mode without a parent listener. The
            // boxed bool is the result.
            if (msg == Msg.IsEditMode) return IsEditMode;
            // инициализация папки книг
            if (msg == Msg.initRecord)
            {
                // Each folder adds its own record count as it reports. init and initsmall reset
                // TotalBooks to 0 first. The message then falls through and is also forwarded.
                TotalBooks += folder.recordList.Count;
            }
            // прогресбар при чтении fb2 без выделения памяти
            if (msg == Msg.progress)
            {
                // currentProgress grows by each reported amount. For example, after reports of 100
                // and 50 with 400 books in total, Progress is 100*150/400.
                if (Root.TotalBooks > 0)
                    Progress = 100 * (currentProgress += (int)param) / Root.TotalBooks;
            }
            // In instance mode every message except the two handled above yields null.
            if (IsInstance) return null;
            return ParentListener?.Invoke(folder, msg, param);
        }
        //----------------------------- конец БРОКЕРА   ------------------------------------------------


        public Task initsmall(string root)
        {
            TotalBooks = 0;
            // This forces instance mode, so Listener no longer forwards and Root.initRecords gets
            // true. The chained assignment sets IsBusy first and IsInit last.
            IsInit = IsInstance = HasProgress = IsBusy = true;
            return Task.Run(() =>
            {
                Root = new RootFolder(null, root, "all");
                Root.ParentListener = Listener;          //----------------------- СЛУШАТЕЛЬ ----------------------------------
                Root.init();
                Root.initRecords(IsInstance);            // параметр управляет синхронизацией с основным потоком
                // Only IsBusy and IsInit are cleared. HasProgress and IsInstance stay true after
                // this run.
                IsBusy = IsInit = false;
            });
        }

        public Task init(string root, string filter, string tryselect = null)
        {
            // A busy model returns a null Task instead of a task, so callers must check for null
            // before waiting on it.
            if (IsBusy) return null;
            IsBusy = true;
            // Close runs through Send, so the old archives and tree are released before the new
            // Root is built.
            Close();            // закрывает все файлы
            IsLocked = true;
            TotalBooks = 0;
            IsInit = true;
            return Task.Run(() =>
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                Root = new RootFolder(null, root, filter);
                Root.ParentListener = Listener;          //----------------------- СЛУШАТЕЛЬ ----------------------------------

                // The tree scan and the three archive loads do not depend on each other.
                // Everything below reads their results, so all four must finish first.
                Task.WaitAll(new[]
                {
                    // заполним дерево каталогов
                    Task.Run(() => { Root.init(); }),
                    // прочитать основной файл индекса, репозиторий строк, справочники
                    Task.Run(() =>
                    {
                        bookZip = new Inpx(root + config.bookZip, ZipArchiveMode.Read);
                        bookZip.read();
                    }),
                    Task.Run(() =>
                    {
                        editZip = new Inpx(root + config.editZip, ZipArchiveMode.Read);
                        editZip.read();
                    }),
                    // прочитаем аннотации для этой папки
                    Task.Run(() => { return annoZip = new Annos(root + config.annoZip, ZipArchiveMode.Read); })
                });
                // On a main-index error, Close drops Root and the sync is skipped. The timing,
                // flag reset and notifications after this block still run, with Root now null.
                if (bookZip.HasError)
                {
                    MessageBox.Show("Ошибка:\r\n" + root + config.bookZip + "\r\n\r\n" + bookZip.ErrorMessage + "\r\n\r\nЧтение отложено\r\nУстраните ошибку и повторите открытие папки снова", "Ошибка при чтении индексов");
                    Close();
                }
                else
                {
                    // оставшиеся записи индекса не использованы
                    List<string> notUsedList = new List<string>(bookZip.entriesDict.Keys);
                    // The list handed to findNotUsed starts with every main-index key. The same
                    // list then goes to bookZip.syncNotUsed and, later, editZip.syncNotUsed, so it
                    // must be filled before either of those runs.
                    Root.QueryChild(Msg.findNotUsed, bookZip, notUsedList);

                    // синхронизировать библиотеку на предмет перемещенных книг
                    // указать для каждой записи индекса папку где они лежат
                    // build inpx for new books
                    bookZip.syncNotUsed(notUsedList);
                    List<BaseFolder> newFolderList = new List<BaseFolder>();
                    // Folders found by findNew are merged by syncNewFolder now, while bookZip,
                    // editZip and annoZip are still open, because it writes entries into them
                    // before the sync tasks read them.
                    Root.QueryChild(Msg.findNew, bookZip, newFolderList);
                    syncNewFolder(newFolderList);

                    // Each task works with a different archive. updateSync runs only after all
                    // three have finished.
                    Task.WaitAll(new[]
                    {
                        // проверить актуальность данных в соответствии с индексом
                        Task.Run(() =>
                        {
                            Root.syncInpx(bookZip, Base.initMode.sync);
                        }),
                        // прочитать toedit и автора и примечания
                        Task.Run(() =>
                        {
                            Root.syncInpx(editZip, Base.initMode.appendToEdit);
                            editZip.syncNotUsed(notUsedList);
                        }),
                        // читаем анно
                        Task.Run(() =>
                        {
                            Root.syncAnno(annoZip.entriesDict);
                            annoZip.syncNotUsed();
                            annoZip.Close();
                        })
                    });
                    Root.updateSync(bookZip, Base.initMode.sync);
                    Root.updateSync(editZip, Base.initMode.appendToEdit);


                    // The indexes are closed once both updateSync passes are done. annoZip was
                    // already closed inside its own task.
                    bookZip.Close();
                    editZip.Close();

                    // если есть временный архив аннотаций, удалить его
                    try
                    {
                        // Errors are ignored, including when the temporary annotation archive does
                        // not exist.
                        File.Delete(Root.RootPath + config.annoTempZip);
                    }
                    catch { }
                    rootList = new List<RootFolder> { Root };
                }
                stopwatch.Stop();
                initTime = (int)stopwatch.ElapsedMilliseconds;
                // The chain clears IsInit first, then IsLocked, then IsBusy, so the busy
                // notification goes out last.
                IsBusy = IsLocked 
                    = IsInit = false;
                if (!IsInstance)
                {
                    // запись свойства уже в синхронизированном потоке
                    config.context.Post(c =>
                    {
                        SetProperty("Root");
                        SetProperty("rootList");
                        SetProperty("initTime");
                        CommandManager.InvalidateRequerySuggested();
                        if (tryselect != null)
                        {
                            // выделим данный файл в дереве
                            Root?.QueryChild(Msg.tryselect, tryselect);
                        }
                    }, null);
                }
                // This is invoked on the worker thread, not through config.context.
                ParentListener?.Invoke(null, Msg.updateDataGrid, null);
            });
        }

        /// <summary>
        /// дочитать файлы в с прогрессбаром
        /// если файла нет, то он вытягивается из архива базы
        /// </summary>
        public Task<bool> initRecords()
        {
            return Task.Run(() =>
            {
                // Returns false without touching any flag when there is nothing to read.
                if (Root == null || Root.TotalBooks == 0) return false;
                if (IsBusy)
                {
                    // A call made while busy acts as a stop request. It flags Root to stop the
                    // running read and returns false.
                    Root.IsStopped = true;
                    return false;
                }
                IsBusy = HasProgress = true;
                Root.IsStopped = false;
                Stopwatch stopwatch = Stopwatch.StartNew();
                // Runs on this pool thread until the tree finishes or sees IsStopped. The elapsed
                // time becomes fb2Time.
                Root.initRecords(IsInstance);
                stopwatch.Stop();
                fb2Time = (int)stopwatch.ElapsedMilliseconds;
                if (!IsInstance)
                {
                    // Send waits, so the fb2Time notification is raised before the flags are
                    // cleared.
                    config.context.Send((c) => { SetProperty("fb2Time"); }, null);
                }
                // IsStopped is cleared here so a stop request does not carry over into the next
                // run.
                Root.IsStopped = HasProgress = false;
                IsBusy = IsLocked = false;
                if (!IsInstance)
                {
                    config.context.Post(c =>
                    {
                        CommandManager.InvalidateRequerySuggested();
                    }, null);
                }
                // The counters are refreshed before IsCompleted is computed from them.
                Root.QueryChild(Msg.infoStatus);
                ParentListener?.Invoke(null, Msg.updateDataGrid, null);
                // True only when every book has been initialised, for example 400 of 400.
                return IsCompleted = Root.TotalBooks == Root.InitBooks ? true : false;
            });
        }

        /// <summary>
        /// записать все данные в файлы
        /// </summary>
        public Task<string> Save()
        {
            return Task.Run(() =>
            {
                if (Root == null)
                {
                    return null;
                }

                // HasProgress being set also resets currentProgress for the write's progress
                // reports.
                IsBusy = IsLocked = HasProgress = true;
                // A single task, so the two index writes run in sequence on another pool thread
                // while this one waits.
                Task.WaitAll(new[]
                {
                    // запись основного индекса
                    Task.Run(() =>
                    {
                        // The old index file is deleted before the new one is opened in Update
                        // mode. Deletion errors, such as a missing file, are ignored.
                        try { File.Delete(Root.Folder + config.bookZip); }
                        catch { }
                        bookZip = new Inpx(Root.Folder + config.bookZip, ZipArchiveMode.Update);
                        if (bookZip.HasError)
                        {
                            // Returning here skips the edit index completely, so its file on disk
                            // is neither deleted nor rewritten.
                            return;
                        }                        
                        Root.writeToInpx(bookZip, Base.initMode.sync);
                        bookZip.Close();
                        // запись индекса правок
                        try { File.Delete(Root.Folder + config.editZip); }
                        catch { }
                        editZip = new Inpx(Root.Folder + config.editZip, ZipArchiveMode.Update);
                        if (editZip.HasError)
                        {
                            return;
                        }
                        Root.writeToInpx(editZip, Base.initMode.appendToEdit);
                        editZip.Close();
                    }),
                });
                // Annotations are written after both indexes, and their error text is kept for the
                // result below.
                var annoError = saveAnno();

                IsBusy = IsLocked = HasProgress = false;
                if (!IsInstance)
                {
                    config.context.Post(c =>
                    {
                        CommandManager.InvalidateRequerySuggested();
                    }, null);
                }
                // The edit index error is reported before the main index error, and that before
                // the annotations'. A null result means all three were written.
                if(editZip.HasError )
                {
                    return editZip.ErrorMessage;
                }
                if (bookZip.HasError)
                {
                    return bookZip.ErrorMessage;
                }
                return annoError;
            }
            );
        }


        private string saveAnno()
        {
            // The new archive is built in full under a random name in the index directory before
            // the existing annotation files are touched. An exception while filling it leaves them
            // in place.
            string tempname = Path.Combine(Root.FullPath, config.IndexDirName, Path.GetRandomFileName()) + ".zip";       // имя файла
            FileStream fs = File.Create(tempname);              // создать файл
            ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Create);        // файл архива на поток файла (fs)
            Root.saveAnno(zip);     // рекурсия и заполнение архива данными
            zip.Dispose();          // закрыть архив
            fs.Close();             // закрыть файл

            // Both old archives are removed before the move, because File.Move does not overwrite
            // an existing target.
            try { File.Delete(Root.RootPath + config.annoTempZip); }
            catch { }
            try { File.Delete(Root.RootPath + config.annoZip); }
            catch { }
            try { File.Move(tempname, Root.RootPath + config.annoZip); }
            catch (Exception e) { return e.Message; }   // the new archive stays under tempname
            return null;
        }

        /// <summary>
        /// перенести изменения из временного архива аннотаций в основной
        /// </summary>
        private void syncAnnoTmp()
        {
            // Outside edit mode the temporary annotations are not merged.
            if (!IsEditMode) return;
            Inpx tempZip = null;
            Inpx targetZip = null;
            // If either archive cannot be opened, nothing is merged and the temporary file is
            // kept.
            try
            {
                tempZip = new Inpx(Root.RootPath + config.annoTempZip, ZipArchiveMode.Read);
                targetZip = new Inpx(Root.RootPath + config.annoZip, ZipArchiveMode.Update);
            }
            catch
            {
                return;
            }
            foreach (string name in tempZip.entriesDict.Keys)
            {
                ZipArchiveEntry source = tempZip.getEntry(name);
                if (source == null) continue;
                if (source.Length == 0)
                {
                    // пустая запись означает удаление аннотации
                    targetZip.getEntry(name)?.Delete();
                }
                else
                {
                    // The entry is created empty and then filled by copying the source bytes. A
                    // failed copy is ignored, and the remaining entries are still processed.
                    ZipArchiveEntry target = targetZip.createEntry(name, null);
                    try
                    {
                        using (Stream input = source.Open())
                        using (Stream output = target.Open())
                        {
                            input.CopyTo(output);
                        }
                    }
                    catch { }
                }
            }
            tempZip.Close();
            targetZip.Close();
            // The temporary archive is deleted only after every entry has been handled.
            try { File.Delete(Root.RootPath + config.annoTempZip); }
            catch { }
        }

        /// <summary>
        /// Reads an external inpx file in the InpxLibrusec format and applies it to the tree in the
        /// given mode. It returns void, so callers can follow it only through IsBusy.
        /// </summary>
        public void ReadInpx(string path, Base.initMode mode)
        {
            if (Root == null)
            {
                return;
            }
            IsBusy = IsLocked = true;
            Task.Run(() =>
            {
                try
                {
                    InpxLibrusec inpx = new InpxLibrusec(path, ZipArchiveMode.Read);
                    inpx.read();
                    Root.syncInpx(inpx, mode);
                    inpx.Close();
                }
                catch (Exception ex)
                {
                    // The error box is shown from the worker thread, and the flags are still reset
                    // after it.
                    MessageBox.Show("При чтении файла inpx возникла ошибка:\r\n" + ex.Message, "Ошибка при чтении inpx");
                }
                // The flags are cleared only when the UI context runs this queued block. The
                // updateDataGrid call below may arrive first.
                config.context.Post(c =>
                {
                    IsBusy = IsLocked = false;
                }, null);
                if (!IsInstance)
                    config.context.Post(c => { CommandManager.InvalidateRequerySuggested(); }, null);
                ParentListener?.Invoke(null, Msg.updateDataGrid, null);
            });
        }

        /// <summary>
        /// Rereads the saved main index and applies it in restoreBooks mode. Root must already be
        /// set, because it is used without a null check.
        /// </summary>
        public void RestoreBooks()
        {
            IsBusy = IsLocked = true;
            Task.Run(() =>
            {
                bookZip = new Inpx(Root.Folder + config.bookZip, ZipArchiveMode.Read);
                bookZip.read();
                Root.syncInpx(bookZip, Base.initMode.restoreBooks);
                bookZip.Close();

                config.context.Post(c =>
                {
                    IsBusy = IsLocked = false;
                }, null);
                if (!IsInstance) config.context.Post(c =>
                {
                    CommandManager.InvalidateRequerySuggested();
                }, null);
                ParentListener?.Invoke(null, Msg.updateDataGrid, null);
            });
        }


        internal void MakeInpx(string path)
        {
            if (Root == null) return;
            Task.Run(() =>
            {
                // Unlike the other operations, the flags are raised inside the task, so IsBusy
                // becomes true only once the task starts. No updateDataGrid notice is sent.
                IsBusy = IsLocked = HasProgress = true;
                BaseInpx inpx = new InpxMake(path);
                // The whole tree is written into the new file at path in makeNewInpx mode.
                Root.writeToInpx(inpx, Base.initMode.makeNewInpx);
                inpx.Close();
                config.context.Post(c =>
                {
                    IsBusy = IsLocked = HasProgress = false;
                }, null);
            });
        }

        internal void ClearData(Base.initMode mode)
        {
            IsBusy = IsLocked = true;
            Task.Run(() =>
            {
                // No index is passed in, so the mode alone decides what syncInpx clears on the
                // tree.
                Root.syncInpx(null, mode);
                config.context.Post(c =>
                {
                    IsBusy = IsLocked = false;
                    // Here the grid refresh runs inside the posted block, after the flags are
                    // cleared, on the UI context.
                    ParentListener?.Invoke(null, Msg.updateDataGrid, null);
                }, null);
            });
        }





        /// <summary>
        /// логика кнопки ОК, сокращен до полного сохранения с блокировкой и прочим для прогресс-бара
        /// </summary>
        /// <returns></returns>
        internal Task<bool> Ok()
        {
            if (IsSetting)
            {
                // The settings path ignores Save's result and always reports true.
                return Task.Run(() => { Save().Wait(); return true; });
            }
            else
            {
                return Task.Run(() => 
                {
                    // initRecords' own result is ignored. Ok is true only when Save returned null,
                    // meaning both indexes and the annotations were written.
                    try { initRecords().Wait(); return Save().Result == null; }
                    finally
                    {
                        // The finally block runs even if initRecords or Save throws, so the
                        // commands are always re-queried.
                        config.context.Send(c => { CommandManager.InvalidateRequerySuggested(); }, null);
                    }
                });
            }
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;
        public virtual void SetProperty(string prop)
        {
            // Raises PropertyChanged with the given name. Computed properties such as IsFree rely
            // on this because they have no setter of their own.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// Copies into the open archives the index and annotation data that newly found folders
        /// carry inside themselves, rewriting entry names with the folder's LocalPath as a prefix.
        /// </summary>
        private void syncNewFolder(List<BaseFolder> newFolders)
        {
            // запись в inpx
            void copy(BaseFolder folder, string bookzip, Inpx toInpx)
            {
                // rawData gives a stream of the folder's own archive, or null when there is none.
                Stream z = folder.rawData(bookzip);
                if (z != null)
                {
                    Inpx fromInpx = new Inpx(z);
                    if (fromInpx.HasError)
                    {
                        return;
                    }
                    foreach (string filename in fromInpx.entriesDict.Keys)
                    {
                        // Only entries whose file name equals config.dataInpName are copied.
                        if (Base.sys.GetFileName(filename) != config.dataInpName)
                        {
                            continue;
                        }
                        string fl = Base.sys.CombinePath(folder.LocalPath, Path.GetDirectoryName(filename));
                        List<object> boollist = new List<object>();
                        // The entry is kept only if the tree has a folder at that relative
                        // directory, that is, when IsExists added something to boollist.
                        Root.QueryChild(Msg.IsExists, fl, boollist);
                        if (boollist.Count != 0)
                        {
                            try
                            {
                                ZipArchiveEntry entry = fromInpx.getEntry(filename);
                                // The entry name gains the folder's LocalPath, so it matches where
                                // the books sit under the root.
                                string fn = folder.LocalPath + "\\" + filename;
                                toInpx.createEntry(fn, entry);
                            }
                            catch (Exception) { }
                        }
                    }
                    fromInpx.Close();
                    z.Close();
                }
            }
            // The folders are processed in reverse of the order findNew collected them.
            newFolders.Reverse();
            foreach (BaseFolder folder in newFolders)
            {
                // The config names are appended straight onto root paths elsewhere. Here they are
                // passed through TrimSeparator before being looked up inside the folder.
                copy(folder, Base.sys.TrimSeparator(config.bookZip), bookZip);
                copy(folder, Base.sys.TrimSeparator(config.editZip), editZip);
                Stream z = folder.rawData(Base.sys.TrimSeparator(config.annoZip));
                if (z != null)
                    annoZip.copyFrom(z, folder.LocalPath);
            }
        }

        /// <summary>
        /// закрыть все файлы, чтобы не мешались
        /// </summary>
        public void Close()
        {
            // The whole body runs on the UI context through Send, so the calling thread waits
            // until everything is released.
            config.context.Send(c =>
            {
                // если есть временный архив аннотаций, удалить его
                try
                {
                    File.Delete(Root?.RootPath + config.annoTempZip);
                }
                catch { }
                // Each archive is closed only if it is present.
                bookZip?.Close();
                editZip?.Close();
                annoZip?.Close();

                try
                {
                    if(Root != null)
                    {
                        // The record list is emptied and then detached. Any failure is ignored so
                        // the rest of the cleanup still runs.
                        Root.RecordList.Clear();
                        Root.RecordList = null;
                    }
                }
                catch { }

                // Asks the tree to clear itself before Root is dropped.
                Root?.QueryChild(Msg.Clear);

                rootList?.Clear();
                Root = null;
                bookZip = editZip = null;
                IsCompleted = false;
                // Bindings get a Root change here, and rootList is nulled just before its own
                // notification.
                SetProperty("Root");
                rootList = null;
                try
                {
                    SetProperty("rootList");
                }
                catch { }
            }, null);
        }
    }
}
