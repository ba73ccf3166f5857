/*
 * Keeps one tab's SQL dump up to date: it builds the local paths from the download address in the
 * shared setting, reports whether the dump and a cached download exist, and fetches a new copy
 * only when the server's date or size differs from what was stored. startUpdate blocks in a retry
 * loop. Each pass probes the server, starts an asynchronous WebClient download into the cache
 * folder, then polls until the completion handler clears IsUpdating or flags a load error. On
 * success the handler moves the cached file over the dump and stores the server date. cancelUpdate
 * and Close stop a running download through the shared web field.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Threading;
using System;
using System.Security.Policy;
using System.Resources;
using System.Collections;

namespace LParser.Model
{
    // tab页面
    partial class TabBase : BaseNotify
    {
        internal TabSetting setting { get; set; }

        // tab标题
        public virtual string TabHeader { get; set; }

        // sql 下载地址 gz
        public string Url
        {
            get
            {
               // With no setting attached this returns an empty string, so the path properties
               // still build instead of failing on null.
               return setting?.Url ?? "";
            }
            set
            {
                // The setter needs setting assigned. The watcher filter follows the new file name,
                // and the status is checked again because both paths change with it.
                setting.Url = value;
                if (sqlmonitor != null) sqlmonitor.Filter = Path.GetFileName(value);
                checkStatus();
                SetProperty(nameof(Url));
            }
        }

        // 最后修改日期
        public string LastModified
        {
            get
            {
                // In design mode a fixed sample value is shown; otherwise this is null while no
                // setting is attached.
                return config.IsDesignMode ? "2019-06-27T15:36:45.5587415+08:00" :  setting?.LastModified;
            }
            set
            {
                // checkStatus writes an empty string here when the dump is missing, so the next
                // date comparison in startUpdate cannot match.
                setting.LastModified = value;
                SetProperty(nameof(LastModified));
            }
        }

        internal string gzName
        {
            get
            {
                // Same file name as sqlName, but in a cache subfolder: a Url ending in x.gz gives
                // Dir\cache\x.gz here and Dir\x.gz for sqlName, so a partial download never
                // overwrites the dump.
                return Path.Combine(Dir,"cache",Path.GetFileName(Url));
            }
        }

        // [sql_name] sql文件名
        internal string sqlName
        {
            get
            {
                // The finished download is moved to this path under the same name.
                return Path.Combine(Dir, Path.GetFileName(Url));
            }
        }

        // 根目录
        internal string Dir { get; set; }

        // 表结构
        internal Shema shema { get; set; }

        // 主要数据(字典分类表)
        internal EntityCollection collection { get; set; }

        // 页面右侧右小部分表格
        public  IEnumerable<object> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                SetProperty(nameof(Items));
            }
        }
        IEnumerable<object> items;


        // 解析器
        SqlParser parser { get; set; }

        // 文件监视器
        FileSystemWatcher sqlmonitor { get; set; }

        // ctor
        public TabBase()
        {
            
        }



        internal void Close()
        {
            // Cancels only an active asynchronous download; unlike cancelUpdate it leaves
            // IsUpdating and the probe response as they are.
            if (web != null)
            {
                web.CancelAsync();
            }
        }

        // 检查状态
        internal  void checkStatus()
        {
            try
            {
                // HasPart reports a leftover or in-progress file in the cache folder. An exception
                // from building the paths, such as with Dir unset, goes to Error instead of
                // escaping to the watcher's event thread.
                HasSql = File.Exists(sqlName);
                HasPart = File.Exists(gzName);
                if (!HasSql)
                {
                    LastModified = "";
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }

        internal void OnInternet(bool state)
        {
        }

        // 开始下载任务
        internal void startUpdate()
        {
            IsUpdating = true;
            // This message shows while the first probe is pending; every failure path replaces it.
            updateMessage = " is not right url." + Url;

            // The loop retries after a failed download, and a second later after a request with
            // no response, such as with no network. It ends on success, an unchanged server copy,
            // an HTTP error response, a request that cannot be made (a malformed address), or
            // cancellation.
            while (IsUpdating)
            {
                try
                {
                    // Reset on every attempt, so a retry starts with no error flag, no update flag
                    // and zero progress.
                    IsLoadError = false;
                    HasUpdated = false;
                    updateProgress = 0;

                    // The response is used only for its headers and closed without reading the
                    // body. The date is formatted with config.DateFormat so it compares as a
                    // string with the stored LastModified.
                    webRequest = (HttpWebRequest)WebRequest.Create(Url);
                    webResponse = (HttpWebResponse)webRequest.GetResponse();
                    lastmod = webResponse.LastModified.ToString(config.DateFormat);
                    long length = webResponse.ContentLength;
                    webResponse.Close();

                    // A download is skipped only when both the date and the size match. For
                    // example, with equal dates but a local file 10 bytes shorter than the
                    // reported length, the download runs again. A server that sends no length
                    // gives -1, which no file length matches.
                    if (lastmod == LastModified)
                    {
                        var file = new FileInfo(sqlName);
                        if(file.Exists && file.Length == length)
                        {
                            HasUpdated = true;
                            break;
                        }
                    }

                    // A cancelUpdate during the probe ends the loop here, before any download
                    // starts.
                    if (!IsUpdating)
                    {
                        break;
                    }

                    updateMessage = "loading " + TabHeader;
                    try
                    {
                        // Creates the cache folder and removes a leftover partial file; a failure
                        // here is swallowed and the download goes ahead.
                        string dd = Path.GetDirectoryName(gzName);
                        if (!Directory.Exists(dd))
                        {
                            Directory.CreateDirectory(dd);
                        }

                        File.Delete(gzName);
                    }
                    catch { }

                    // A new client is made for every attempt and kept in web, so cancelUpdate,
                    // Close and the completion handler can reach it.
                    web = new WebClient();
                    web.DownloadFileCompleted += Wc_DownloadFileCompleted;
                    web.DownloadProgressChanged += Wc_DownloadProgressChanged;
                    web.DownloadFileAsync(new Uri(Url), gzName);

                    // Polls every 100 ms. The loop exits when the completion handler clears
                    // IsUpdating, or sets IsLoadError so the outer loop retries.
                    while (IsUpdating && !IsLoadError)
                    {
                        Thread.Sleep(100);
                    }
                }
                catch (WebException e)
                {
                    // An attached response means the server answered with an error status; that is
                    // shown once and ends the loop. Without one, as when no connection can be
                    // made, it waits a second and retries.
                    var res = e.Response as HttpWebResponse;
                    if (res != null)
                    {
                        show(string.Concat(new string[] {
                                "Please contact with administrator to verify. \r\n\r\n",
                                e.Message,
                                "\r\n\r\nStatus: ", res.StatusCode.ToString(),
                                "\r\nDescription: ", res.StatusDescription,
                                "\r\n\r\n(Please check the http/https prefix.)"
                            }), "web exception!");
                        break;
                    }
                    updateMessage = "Update failed due to " + e.Message;
                    Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    // Other failures, such as WebRequest.Create rejecting the address, end the
                    // loop without a retry.
                    updateMessage = "Update failed due to " + e.Message;
                    break;
                }
            }
            

            IsUpdating = false;
        }

        // 下载失败或者成功
        void Wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // IsLoadError releases the polling loop in startUpdate, which then makes another
            // attempt while IsUpdating is still true.
            if (e.Error != null)
            {
                updateMessage = "Update failed due to " + e.Error.Message;
                IsLoadError = true;
                return;
            }
            updateMessage = "";
            web.Dispose();
            web = null;
            if (e.Cancelled)
            {
                try
                {
                    // A cancelled download leaves only a partial file in the cache folder, which
                    // is removed; the stored date stays as it was.
                    File.Delete(gzName);
                }
                catch { }
                return;
            }
            try
            {
                // The rename replaces the old file in one step and runs here, so the watcher always
                // finds a file, the date below is stored after the move and a failed move is caught.
                moveDownloadedFile(null);
            }
            catch (Exception e2)
            {
                // The date is not stored, so the next run downloads again.
                IsUpdating = false;
                show("Update success, but fail to save file due to " + e2.Message, "move file exception!");
                return;
            }
            // The server date is recorded only on a completed, uncancelled download, so the next
            // run can skip an unchanged copy. The update ends only then, so that what follows it
            // finds the new file and its date.
            LastModified = lastmod;
            HasUpdated = true;
            IsUpdating = false;
        }

        // Kept out of the download methods, so that they run where no window can be shown.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void show(string text, string caption)
        {
            MessageBox.Show(text, caption);
        }

        // 下载过程
        void Wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Only mirrors WebClient's percentage into the bound property.
            updateProgress = e.ProgressPercentage;
        }

        // 取消下载
        internal void cancelUpdate()
        {
            // IsUpdating is cleared first, so the polling loop in startUpdate exits and the retry
            // loop starts no new attempt. Closing webResponse covers a cancel that arrives during
            // the probe.
            IsUpdating = false;
            if (web != null)
            {
                web.CancelAsync();
            }
            if (webResponse != null)
            {
                webResponse.Close();
            }
        }
    }
}
